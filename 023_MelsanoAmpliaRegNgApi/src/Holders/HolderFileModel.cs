/*
 * Holder file view extending FileModel: type, optional subtype and document part, geolocation, two
 * validation flags and the list of DocumentValidationModel results for the file.
 */
using System.Collections.Generic;
using Melsano.AmpliaRegNg.Api.DocumentValidation;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Holders
{
    public class HolderFileModel : FileModel
    {
        public string Type { get; set; }
        public HolderFileSubtypes? Subtype { get; set; }
        public DocumentParts? DocumentPart { get; set; }
        public GeolocationModel Geolocation { get; set; }
        public bool HasValidations { get; set; }
        public bool Validated { get; set; }
        public List<DocumentValidationModel> DocumentValidations { get; set; }
    }
}
