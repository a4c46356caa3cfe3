using Melsano.TelreTo.Api;
using System;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// An error found while checking the integrity of a document.
    /// </summary>
    public class DocumentIntegrityError
    {
        /// <summary>
        /// The document which was in error.
        /// </summary>
        [JsonProperty("doc")]
        public Guid DocumentId { get; set; }

        /// <summary>
        /// The last signature id which was a problem.
        /// </summary>
        [JsonProperty("lsg")]
        public Guid LastSignatureId { get; set; }

        /// <summary>
        /// The subscription.
        /// </summary>
        [JsonProperty("sub")]
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// When the error was found.
        /// </summary>
        [JsonProperty("crd")]
        public DateTimeOffset DateCreatedUtc { get; set; }

        /// <summary>
        /// The failed checks.
        /// </summary>
        [JsonProperty("fck")]
        public DocumentIntegrityChecks FailedChecks { get; set; }
    }
}
