/*
 * Pre-approved order request whose optional holder files carry Type as a free string, not the
 * HolderFileTypes enum that the obsolete model uses.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CreatePreApprovedOrderRequest2<TParams> : CreatePreApprovedOrderBaseRequest<TParams>
        where TParams : CreatePreApprovedOrderParameters {

        public List<HolderFileReferenceModel2> HolderFiles { get; set; }
    }


    /// <summary>
    /// Each holder file needs an upload and a non-empty Type string, while Subtype and DocumentPart
    /// may be left null.
    /// </summary>
    public class HolderFileReferenceModel2 {
        [Required]
        public UploadModel File { get; set; }
        [Required]
        public string Type { get; set; }
        public HolderFileSubtypes? Subtype { get; set; }
        public DocumentParts? DocumentPart { get; set; }
    }
}
