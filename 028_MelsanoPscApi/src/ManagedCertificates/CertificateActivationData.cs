/*
 * Activates a certificate given only a required CertificateUsageSession.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.ManagedCertificates
{
    public class CertificateActivationData
    {
        [Required]
        public string CertificateUsageSession { get; set; }
    }
}
