/*
 * User record fetched by id, mapped from snake_case JSON fields onto the properties below,
 * including its status, profile and timestamps.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class GetUserResponse
    {
        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("user_name")]
        public string UserName { get; set; }

        [JsonProperty("app_name")]
        public string AppName { get; set; }

        [JsonProperty("user_email")]
        public string UserEmail { get; set; }

        [JsonProperty("user_mobile")]
        public string UserMobile { get; set; }

        [JsonProperty("status")]
        public RasUserStatus Status { get; set; }

        /// <summary>
        /// Both timestamps are non-nullable DateTime, so a timestamp missing from the JSON leaves
        /// default(DateTime) rather than null.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("last_updated_at")]
        public DateTime LastUpdatedAt { get; set; }

        [JsonProperty("profile_id")]
        public string ProfileId { get; set; }
    }
}
