/*
 * Fields shared by holder-type requests and inherited by HolderTypeCreateRequest: an optional name
 * (up to 200) and code (up to 50), two document-type lists and a confirmation flag.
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
        /// <summary>
        /// On a list, Required only rejects null, so an empty list of document types still passes.
        /// </summary>
        [Required]
        public List<string> RequiredDocumentsTypes { get; set; }
        [Required]
        public List<string> OptionalDocumentsTypes { get; set; }
        public bool ConfirmationRequired { get; set; }
    }
}
