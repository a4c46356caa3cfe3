using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// The Pin is required; the Puk is optional.
    /// </summary>
    public class GenerateManagedCertificateKeyRequest
    {
        /// <summary>
        /// The Pin to use in the certificate's PKCS#11 key.
        /// </summary>
        [Required]
        public string Pin { get; set; }

        /// <summary>
        /// The PUK that grants additional authentication capabilities over the certificate's PKCS#11 key and SMS Authentication.
        /// If not provided, Amplia will generate one.
        /// </summary>
        public string Puk { get; set; }
    }
}
