using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// Full key view, including public material.
    /// </summary>
    public class KeyModel : KeySummary
    {
        /// <summary>
        /// Indicates whether the Key can be deleted or not.
        /// </summary>
        public bool CanDelete { get; set; }
        /// <summary>
        /// Present only for RSA keys.
        /// </summary>
        public RSAPublicParametersModel RSAPublicParameters { get; set; }

        /// <summary>
        /// The public key bytes in Base64 encoding.
        /// </summary>
        public string PublicKey { get; set; }

        /// <summary>
        /// The embedded Certificate Signing Request for this key, bundled by the issuing Certificate Authority.
        /// </summary>
        /// <remarks>Only present when <see cref="AssociatedCAId"/> is defined.</remarks>
        public string Csr { get; set; }

        /// <summary>
        /// Details of the CSR when present, or null otherwise.
        /// </summary>
        public CsrInfo CsrInfo { get; set; }

        /// <summary>
        /// The size of the key.
        /// </summary>
        public int Size { get; set; }
        /// <summary>
        /// Curve applies only to elliptic curve keys.
        /// </summary>
        public KeyTypes KeyType { get; set; }
        public string Curve { get; set; }
        public DigestAlgorithms RecommendedDigestAlgorithm { get; set; }
        /// <summary>
        /// Where the key is held.
        /// </summary>
        public string KeyStore { get; set; }
        public string KeyStorePartitionName { get; set; }
    }

    /// <summary>
    /// The Modulus and Exponent that encode an RSA Key's public part.
    /// </summary>
    public class RSAPublicParametersModel
    {
        /// <summary>
        /// Big-endian byte arrays, as in the standard RSA public key parameters.
        /// </summary>
        public byte[] Modulus { get; set; }
        public byte[] Exponent { get; set; }
    }
}
