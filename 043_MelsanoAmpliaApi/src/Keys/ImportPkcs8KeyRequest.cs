using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// Pkcs8 is Base64 text, not raw bytes; Password is currently ignored.
    /// </summary>
    public class ImportPkcs8KeyRequest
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
        /// A base64-encoded PKCS#8 string to import.
        /// </summary>
        [Required]
        public string Pkcs8 { get; set; }

        /// <summary>
        /// Parameter for future use. Currently ignored.
        /// </summary>
        public string Password { get; set; }
    }
}
