/*
 * Changes a certificate's PIN or PUK: requires the usage session, the current PinOrPuk with IsPuk
 * saying which it is, and NewPin; NewPuk is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.ManagedCertificates
{
    public class ChangeCertificatePinPukData
    {
        [Required]
        public string CertificateUsageSession { get; set; }

        [Required]
        public string PinOrPuk { get; set; }

        public bool IsPuk { get; set; }

        [Required]
        public string NewPin { get; set; }

        public string NewPuk { get; set; }
    }
}
