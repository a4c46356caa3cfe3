/*
 * Failable identification outcome: the id sits on the response, and BioIdentificationResult
 * carries the matched subject's id and identifier. BioIdentificationStatusModel wraps this
 * response under its own IdentificationId.
 */
using System;

namespace Melsano.TelreTo.Api.Bio.Identifications
{
    public class BioIdentificationResponse : FailableResponse<BioIdentificationFailures, BioIdentificationResult>
    {
        /// <summary>
        /// Id for use in subsequent GetIdentificationStatus calls.
        /// </summary>
        public Guid IdentificationId { get; set; }
    }

    public class BioIdentificationResult
    {
        public Guid IdentifiedSubjectId { get; set; }
        public string IdentifiedSubjectIdentifier { get; set; }
    }
}
