using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// The caller supplies the IV and must keep it to decrypt later.
    /// </summary>
    public class SymmetricEncryptRequest
    {
        /// <summary>
        /// The data to encrypt.
        /// </summary>
        [Required]
        public byte[] Plaintext { get; set; }

        /// <summary>
        /// Required.
        /// </summary>
        [Required]
        public byte[] IV { get; set; }

        /// <summary>
        /// Required when the key has a PIN. In this case the user may specify his PUK instead.
        /// </summary>
        public string Pin { get; set; }
    }
}
