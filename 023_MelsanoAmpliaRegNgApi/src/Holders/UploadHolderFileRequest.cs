/*
 * Upload request: FileName and MimeType are required, StorageId is a plain Guid with no attribute,
 * and type, subtype, document part and geolocation are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Holders
{
    public class UploadHolderFileRequest
    {
        public Guid StorageId { get; set; }
        [Required] public string FileName { get; set; }

        public string Type { get; set; }
        public HolderFileSubtypes? Subtype { get; set; }
        public DocumentParts? DocumentPart { get; set; }
        [Required] public string MimeType { get; set; }
        public GeolocationModel Geolocation { get; set; }
    }
}
