/*
 * Identifies an upload by a required id, a name of at most 200 characters, and a content type.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    public class UploadModel
    {

        [Required]
        public string Id { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [Required]
        public string ContentType { get; set; }

    }

}
