/*
 * Finishing enrollment requires the CSR thumbprint, the same field that DeviceEnrollResponse
 * carries.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceCompleteEnrollmentRequest
    {
        [Required]
        public string CsrThumbprint { get; set; }
    }
}
