/*
 * Upload description that adds a required display name and a Key to UploadModel.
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
        /// Copies only Id, Name and ContentType; DisplayName and Key stay null until the caller
        /// sets them.
        /// </summary>
        public FileUploadModel(UploadModel upload)
        {
            Id = upload.Id;
            Name = upload.Name;
            ContentType = upload.ContentType;
        }
    }
}
