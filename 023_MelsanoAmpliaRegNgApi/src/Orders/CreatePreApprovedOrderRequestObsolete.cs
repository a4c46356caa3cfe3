/*
 * Request and holder-file model marked [Obsolete], so code that references them gets a compiler
 * warning. CreatePreApprovedOrderRequest2 and HolderFileReferenceModel2 are the non-obsolete
 * counterparts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders {
    [Obsolete]
    public class CreatePreApprovedOrderRequest<TParams> : CreatePreApprovedOrderBaseRequest<TParams>
        where TParams : CreatePreApprovedOrderParameters {

        public List<HolderFileReferenceModel> HolderFiles { get; set; }
    }

    [Obsolete]
    public class HolderFileReferenceModel {
        [Required]
        public UploadModel File { get; set; }
        /// <summary>
        /// Type is a non-nullable enum with no validation attribute, so an omitted value stays at
        /// the enum default.
        /// </summary>
        public HolderFileTypes Type { get; set; }
        public HolderFileSubtypes? Subtype { get; set; }
        public DocumentParts? DocumentPart { get; set; }
    }
}
