/*
 * Failable result of finishing device authentication, which adds a device token string.
 */
namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceCompleteAuthenticationResponse : FailableResponse<DeviceAuthenticationFailures>
    {
        public string DeviceToken { get; set; }
    }
}
