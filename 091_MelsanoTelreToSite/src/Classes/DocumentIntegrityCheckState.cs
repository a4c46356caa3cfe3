using Melsano.TelreTo.Api;
using Newtonsoft.Json;
using System;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// The state of a document integrity check.
    /// </summary>
    public class DocumentIntegrityCheckState
    {
        /// <summary>
        /// The started date.
        /// </summary>
        [JsonProperty("std")]
        public DateTimeOffset? StartedAt { get; set; }

        /// <summary>
        /// The last updated date.
        /// </summary>
        [JsonProperty("lud")]
        public DateTimeOffset? LastUpdatedAt { get; set; }

        /// <summary>
        /// The date completed.
        /// </summary>
        [JsonProperty("cpd")]
        public DateTimeOffset? CompletedAt { get; set; }

        /// <summary>
        /// The last processed document.
        /// </summary>
        [JsonProperty("lpd")]
        public Guid? LastProcessedDocumentId { get; set; }

        /// <summary>
        /// The processed count.
        /// </summary>
        [JsonProperty("prc")]
        public int ProcessedCount { get; set; }

        /// <summary>
        /// The error count.
        /// </summary>
        [JsonProperty("erc")]
        public int ErrorCount { get; set; }

        /// <summary>
        /// The status.
        /// </summary>
        [JsonProperty("sts")]
        public DiagnosticCheckStatus Status { get; set; }
    }
}
