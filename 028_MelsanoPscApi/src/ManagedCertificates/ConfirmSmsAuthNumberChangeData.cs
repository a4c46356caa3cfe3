/*
 * Confirms an SMS authentication number change with a required usage session and a required code.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.ManagedCertificates
{
    public class ConfirmSmsAuthNumberChangeData
    {
        [Required]
        public string CertificateUsageSession { get; set; }

        [Required]
        public string Code { get; set; }
    }
}
