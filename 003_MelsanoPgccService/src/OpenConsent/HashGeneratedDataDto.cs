using Newtonsoft.Json;
using System;

namespace Melsano.PgccService.OpenConsent
{
    /// <summary>Data transfer object for the result of generating hashes on OpenConsent API</summary>
    /// <remarks>Check https://openconsent.imonitore.com.br/ for the complete documentation</remarks>
    internal class HashGeneratedDataDto : EventDataDto
    {
        /// <summary>Hash identification</summary>
        [JsonProperty("idHash")]
        public string HashId { get; set; }

        /// <summary>Hash value</summary>
        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>Customer reference</summary>
        [JsonProperty("externalReferenceId")]
        public string ExternalReferenceId { get; set; }

        /// <summary>Date and time that hash expires</summary>
        [JsonProperty("expiresAt")]
        public DateTimeOffset? ExpiresAt { get; set; }
    }
}
