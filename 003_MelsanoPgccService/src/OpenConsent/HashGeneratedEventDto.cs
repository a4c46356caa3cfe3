/*
 * Maps a JSON event object with "event", "eventId", "timestamp" and "data" keys onto properties
 * via Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.PgccService.OpenConsent
{
    internal class HashGeneratedEventDto
    {
		[JsonProperty("event")]
		public string Event { get; set; }

        [JsonProperty("eventId")]
        public string EventId { get; set; }

        /// <summary>
        /// Nullable, so a missing or null timestamp deserializes to null.
        /// </summary>
        [JsonProperty("timestamp")]
		public System.DateTimeOffset? Timestamp { get; set; }

		[JsonProperty("data")]
		public HashGeneratedDataDto Data { get; set; }
    }
}
