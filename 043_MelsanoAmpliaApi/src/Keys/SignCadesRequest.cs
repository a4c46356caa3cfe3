using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// A basic request to instruct the key to encapsulate the provided data in a CMS digital signature, using
    /// the provided encoded X509 certificate to compose the e-CAdES-BES signature.
    /// </summary>
    /// <remarks>
    /// Only the root certificate for the selected certificate must have been previously ordered by the customer's account.<br/>
    /// If it's a certificate authority (i.e. it has prior versions), SubCA, then the authority must also have a valid root to chain to in the same account.<br/>
    /// The Key must have been generated in Amplia to function for this operation.<br/>
    /// Custom PKCS#1 attributes are not supported.
    /// </remarks>
    public class SignCadesRequest
    {
        /// <summary>
        /// The raw bytes of data to sign.
        /// </summary>
        [Required]
        public byte[] Data { get; set; }

        /// <summary>
        /// The certificate encoded as a X509 Base64 string. May be a full trust chain.
        /// </summary>
        [Required]
        public byte[] Certificate { get; set; }

        /// <summary>
        /// Required when the key has a PIN. In this case the user may specify his PUK instead.
        /// </summary>
        public string Pin { get; set; }
    }
}
