/*
 * Points at a stored initials image by storage id plus its MIME type; Required rejects null or
 * empty values for both.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    public class SignatureInitialsImagePostRequest
    {
        [Required]
        public string ImageStorageId { get; set; }

        /// <summary>
        /// Example: image/png
        /// </summary>
        [Required]
        public string MimeType { get; set; }
    }
}
