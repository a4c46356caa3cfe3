/*
 * Describes a file to inspect by a name and a content type, both marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api
{
    public class UploadInspectionModel
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public string ContentType { get; set; }
    }
}
