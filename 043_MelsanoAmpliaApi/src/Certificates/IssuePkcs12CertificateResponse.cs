using System.Linq;

namespace Melsano.Amplia.Api.Certificates
{
    /// <summary>
    /// A response from issuing a .pfx file.
    /// </summary>
    public class IssuePkcs12CertificateResponse
    {
        /// <summary>
        /// The content of the PKCS#12 file (.pfx).
        /// </summary>
        public byte[] PfxContent { get; set; }

        /// <summary>
        /// The certificate model for the newly-issued certificate.
        /// </summary>
        public CertificateModel2 Model { get; set; }
    }
}
