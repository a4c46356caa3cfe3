namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Base class for signature requests
    /// </summary>
    public class BaseSignRequest
    {
        /// <summary>
        /// Gets or sets the bytes containing the certificate thumbprint in the
        /// store
        /// </summary>
        public byte[] CertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the digest algorithm to be used on the signature.
        /// </summary>
        public string DigestAlgorithm { get; set; }
    }
}
