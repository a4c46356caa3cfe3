/*
 * Enrollment response carrying the CSR thumbprint, the value that DeviceCompleteEnrollmentRequest
 * asks for.
 */
namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceEnrollResponse
    {
        public string CsrThumbprint { get; set; }
    }
}
