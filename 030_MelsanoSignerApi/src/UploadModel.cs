/*
 * Base upload reference: required Id, Name and ContentType, with Name capped at 200 characters.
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
