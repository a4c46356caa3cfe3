using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// A low-level request to perform signature operations by the Key over a hash, using the returned bytes for embedding into custom structures.
    /// </summary>
    public class SignHashRequest
    {
        /// <summary>
        /// The <see cref="Hash"/> to sign.
        /// </summary>
        [Required]
        public byte[] Hash { get; set; }

        /// <summary>
        /// The <see cref="DigestAlgorithms"/> that was used to calculate the <see cref="Hash"/>.
        /// </summary>
        [RequiredNonDefault]
        public DigestAlgorithms DigestAlgorithm { get; set; }

        /// <summary>
        /// Required when the key has a PIN. In this case the user may specify his PUK instead.
        /// </summary>
        public string Pin { get; set; }
    }
}
