using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// The IV must be the same one that was used for encryption.
    /// </summary>
    public class SymmetricDecryptRequest
    {
        /// <summary>
        /// The ciphertext to decrypt.
        /// </summary>
        [Required]
        public byte[] Cipher { get; set; }

        /// <summary>
        /// Required, and must match the IV that was used to encrypt.
        /// </summary>
        [Required]
        public byte[] IV { get; set; }

        /// <summary>
        /// Required when the key has a PIN. In this case the user may specify his PUK instead.
        /// </summary>
        public string Pin { get; set; }
    }
}
