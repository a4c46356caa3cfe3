using Melsano.Signer.Api.Documents;
using System;

namespace Melsano.Signer.Api.Signature
{
    public class CompleteFastSignatureResponse : CompleteSignatureResponse
    {
        /// <summary>
        /// The id of the generated document.
        /// </summary>
        public Guid? DocumentId { get; set; }
        public CompleteFastSignatureResponse() { }

        /// <param name="docId">The id of the generated document.</param>
        public CompleteFastSignatureResponse(CompleteSignatureResponse response, Guid? docId = default)
        {
            // response must not be null. docId defaults to null when omitted.
            Success = response.Success;
            ValidationResults = response.ValidationResults;
            DocumentId = docId;
        }
    }
}
