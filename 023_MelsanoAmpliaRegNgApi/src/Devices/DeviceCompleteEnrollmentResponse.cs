/*
 * Failable result of finishing enrollment, carrying certificate content as bytes.
 */
namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceCompleteEnrollmentResponse : FailableResponse<DeviceCompleteEnrollmentFailures>
    {
        public byte[] CertificateContent { get; set; }
    }
}
