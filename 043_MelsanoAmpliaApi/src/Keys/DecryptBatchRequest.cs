using Melsano.DataAnnotations;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// A request to perform decryption operation to reveal plaintexts from ciphers that were encrypted with the associated Key's public key.
    /// </summary>
    public class DecryptBatchRequest
    {
        /// <summary>
        /// Obligatory when the referenced key has a PIN.
        /// </summary>
        public string Pin { get; set; }

        /// <summary>
        /// The list of ciphers to decrypt, each with an appropriate algorithm (deprecated) and ciphertext.
        /// </summary>
        [Required]
        public List<CipherAlgorithmAndValueModel> Ciphers { get; set; }
    }

    /// <summary>
    /// RequiredNonDefault rejects the enum's default value, so an algorithm must be named
    /// explicitly.
    /// </summary>
    public class CipherAlgorithmAndValueModel
    {
        /// <summary>
        /// The encryption algorithm that was used to generate the referenced cipher.
        /// </summary>
        [RequiredNonDefault]
        public EncryptionAlgorithms Algorithm { get; set; }

        /// <summary>
        /// The cipher to be decrypted.
        /// </summary>
        [Required]
        public byte[] Value { get; set; }
    }
}
