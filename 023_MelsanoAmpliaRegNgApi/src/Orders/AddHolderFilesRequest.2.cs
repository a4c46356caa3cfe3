/*
 * Request body pairing uploaded holder files with a holder type. Both must be non-null to pass
 * model validation, though an empty file list passes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class AddHolderFilesRequest
    {
        [Required]
        public List<HolderFileReferenceModel2> HolderFiles { get; set; }
        [Required]
        public HolderTypeReference HolderType { get; set; }
    }
}
