using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// Password is currently ignored, so the Key bytes are imported exactly as they are sent.
    /// </summary>
    public class ImportAesKeyRequest
    {
        /// <summary>
        /// The name of the Key.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// The key-store to host the Key.
        /// </summary>
        public string KeyStore { get; set; }

        /// <summary>
        /// The AES key to import.
        /// </summary>
        [Required]
        public byte[] Key { get; set; }

        /// <summary>
        /// Parameter for future use. Currently ignored.
        /// </summary>
        public string Password { get; set; }
    }
}
