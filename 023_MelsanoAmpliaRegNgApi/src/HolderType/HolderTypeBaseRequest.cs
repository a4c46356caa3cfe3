/*
 * Shared fields for holder-type requests. Name and Code are length-capped but not required, so
 * null passes. Both document-type lists must be present, though [Required] still accepts an empty
 * list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeBaseRequest
    {
        [MaxLength(200)]
        public string Name { get; set; }
        [MaxLength(50)]
        public string Code { get; set; }
        [Required]
        public List<string> RequiredDocumentsTypes { get; set; }
        [Required]
        public List<string> OptionalDocumentsTypes { get; set; }
        public bool ConfirmationRequired { get; set; }
    }
}
