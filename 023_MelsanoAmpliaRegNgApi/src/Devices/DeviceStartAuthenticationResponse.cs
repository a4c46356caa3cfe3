/*
 * Start of device authentication: returns a state string along with the digest algorithm and the
 * value to sign.
 */
namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceStartAuthenticationResponse
    {
        public string State { get; set; }

        public DigestAlgorithmAndValueModel ToSignHash { get; set; }
    }
}
