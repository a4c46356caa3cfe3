using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// A request to perform an encryption operation with the specified algorithm scheme, to hide a plaintext within a cipher that will
    /// require the associated Key's private key to decrypt.
    /// </summary>
    public class EncryptRequest
    {
        /// <summary>
        /// The encryption algorithm to use in the encryption operation.
        /// </summary>
        [RequiredNonDefault]
        public EncryptionAlgorithms Algorithm { get; set; }

        /// <summary>
        /// The plaintext to encrypt.
        /// </summary>
        [Required]
        public byte[] Plaintext { get; set; }
    }
}
