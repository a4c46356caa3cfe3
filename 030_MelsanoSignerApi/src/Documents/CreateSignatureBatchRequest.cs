/*
 * Certificate-based signature batch request, plus the pair that names one document entry.
 */
using System;

namespace Melsano.Signer.Api.Documents
{
    public class CreateSignatureBatchRequest : BaseCreateSignatureBatchRequest
    {
        public byte[] Certificate { get; set; }

        /// <summary>
        /// User time zone offset in minutes
        /// </summary>
        public int? UserTimeZoneOffset { get; set; }
    }

    /// <summary>
    /// Both identifiers are non-nullable, so an absent value becomes Guid.Empty.
    /// </summary>
    public class DocumentFlowActionModel
    {
        public Guid DocumentId { get; set; }

        public Guid FlowActionId { get; set; }
    }
}
