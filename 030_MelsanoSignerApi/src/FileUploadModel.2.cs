/*
 * Extends an upload with a required display name of at most 200 characters and a Key marked
 * SwaggerExclude.
 */
using Melsano.Signer.Api.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    public class FileUploadModel : UploadModel
    {

        [Required]
        [MaxLength(200)]
        public string DisplayName { get; set; }

        [SwaggerExclude]
        public string Key { get; set; }

        public FileUploadModel()
        {
        }

        /// <summary>
        /// Copies Id, Name and ContentType from the given upload; DisplayName and Key stay unset.
        /// </summary>
        public FileUploadModel(UploadModel upload)
        {
            Id = upload.Id;
            Name = upload.Name;
            ContentType = upload.ContentType;
        }

    }

}
