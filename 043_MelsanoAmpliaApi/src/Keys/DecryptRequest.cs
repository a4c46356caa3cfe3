using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// A request to perform decryption operation to reveal a plaintext from a cipher that was encrypted with the associated Key's public key.
    /// </summary>
    public class DecryptRequest
    {
        /// <summary>
        /// The cipher to decrypt, along with the encryption algorithm that was used to generate it.
        /// </summary>
        [Required]
        public CipherAlgorithmAndValueModel Cipher { get; set; }

        /// <summary>
        /// Obligatory when the referenced key has a PIN.
        /// </summary>
        public string Pin { get; set; }
    }
}
