using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// Selects the documents to sign either through an explicit Documents list or through
    /// DocumentListParams.
    /// </summary>
    public abstract class BaseCreateSignatureBatchRequest
    {
        /// <summary>
        /// Documents to be signed
        /// </summary>
        public List<DocumentFlowActionModel> Documents { get; set; }

        /// <summary>
        /// Search and filter parameters to apply when retrieving eligible documents to be signed
        /// </summary>
        public DocumentListParameters DocumentListParams { get; set; }

        /// <summary>
        /// Derived from DocumentListParams and not serialized. Any non-null filter turns on
        /// filter-based selection.
        /// </summary>
        [JsonIgnore]
        public bool UseDocumentListParams { get { return DocumentListParams != null; } }
    }
}
