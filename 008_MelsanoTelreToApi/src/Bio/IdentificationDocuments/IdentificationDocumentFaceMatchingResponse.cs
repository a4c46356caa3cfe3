/*
 * Adds a session id to a result failing with DocumentFaceMatchingFailures.
 */
using System;

namespace Melsano.TelreTo.Api.Bio.IdentificationDocuments
{
    public class IdentificationDocumentFaceMatchingResponse : FailableResponse<DocumentFaceMatchingFailures>
    {
        public Guid SessionId { get; set; }
    }
}
