/*
 * Starts an SMS number change: requires the usage session and NewSmsAuthNumber;
 * SignatureForSmsAutofill is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.ManagedCertificates
{
    public class StartSmsAuthNumberChangeData
    {
        [Required]
        public string CertificateUsageSession { get; set; }
        
        [Required]
        public string NewSmsAuthNumber { get; set; }

        public string SignatureForSmsAutofill { get; set; }
    }
}
