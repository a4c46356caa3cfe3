using System.Linq;

namespace Melsano.Amplia.Api.Certificates
{
    /// <summary>
    /// A response from issuing a .pfx file.
    /// </summary>
    public class IssueSoftwareCertificateResponse
    {
        /// <summary>
        /// The certificate model for the newly-issued certificate.
        /// </summary>
        public CertificateModel2 Model { get; set; }

        /// <summary>
        /// The content of the PKCS#12 file (.pfx).
        /// </summary>
        public byte[] Pkcs12Der { get; set; }

        /// <summary>
        /// The certificate of the individual in DER encoding.
        /// </summary>
        public byte[] CertificateDer { get; set; }

        /// <summary>
        /// The certificate of the individual in PEM encoding.
        /// </summary>
        public string CertificatePem { get; set; }

        /// <summary>
        /// The public key of the key pair in DER encoding.
        /// </summary>
        public byte[] PublicKeyDer { get; set; }

        /// <summary>
        /// The public key of the key pair in PEM encoding.
        /// </summary>
        public string PublicKeyPem { get; set; }

        /// <summary>
        /// The private key of the key pair in PKCS#8 DER encoding.
        /// </summary>
        public byte[] PrivateKeyPkcs8Der { get; set; }

        /// <summary>
        /// The private key of the key pair in PKCS#8 PEM encoding.
        /// </summary>
        public string PrivateKeyPkcs8Pem { get; set; }

        /// <summary>
        /// The private key of the key pair in PKCS#1 DER encoding.
        /// </summary>
        public byte[] PrivateKeyPkcs1Der { get; set; }

        /// <summary>
        /// The private key of the key pair in PKCS#1 PEM encoding.
        /// </summary>
        public string PrivateKeyPkcs1Pem { get; set; }
    }
}
