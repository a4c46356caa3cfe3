/*
 * Reports separately whether a file's content type and its extension passed validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api
{
    public class UploadInspectionResultModel
    {
        public bool IsContentTypeValid { get; set; }
        public bool IsExtensionValid { get; set; }
    }
}
