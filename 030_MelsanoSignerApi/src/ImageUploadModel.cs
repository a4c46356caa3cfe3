/*
 * Image reference by stored Id and content type; Save is false when omitted.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    public class ImageUploadModel
    {
        [Required]
        public string Id { get; set; }

        [Required]
        public string ContentType { get; set; }

        public bool Save { get; set; }
    }
}
