/*
 * Holder photo upload reference: session State, the stored file's id, its file name and its MIME
 * type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicUploadHolderPhotoRequest
    {
        [Required]
        public string State { get; set; }

        /// <summary>
        /// A Guid without any attribute, so an omitted value stays Guid.Empty and passes
        /// validation.
        /// </summary>
        public Guid StorageId { get; set; }

        [Required]
        public string FileName { get; set; }

        [Required]
        public string MimeType { get; set; }
    }
}
