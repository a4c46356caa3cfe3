/*
 * Binary content and its MIME type, both required; the type is capped at 255 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public class FileContentModel
    {
        [Required]
        public byte[] Content { get; set; }

        [Required]
        [MaxLength(255)]
        public string MimeType { get; set; }
    }
}
