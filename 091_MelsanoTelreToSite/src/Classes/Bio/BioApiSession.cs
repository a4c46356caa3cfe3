/*
 * Holds the settings of a biometric session as an ApiSession subtype. JsonProperty gives each
 * property a short JSON key, and Deserialize rebuilds an instance from such a JSON string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.Bio
{
    public class BioApiSession : ApiSession
    {
        /// <summary>
        /// The three-letter keys are the names used on the wire. If a key is renamed, JSON written
        /// under the old key no longer fills that property, so it keeps its default.
        /// </summary>
        [JsonProperty("sty")]
        public BioSessionTypes SessionType { get; set; }
        
        [JsonProperty("cnt")]
        public BioSessionConnectionTypes ConnectionType { get; set; }

        [JsonProperty("sub")]
        public Guid SubscriptionId { get; set; }

        [JsonProperty("sid")]
        public Guid SessionId { get; set; }

        [JsonProperty("aid")]
        public Guid? AgentId { get; set; }

        [JsonProperty("pid")]
        public Guid ConnectionId { get; set; }
        
        // Face-related settings

        [JsonProperty("mfd")]
        public bool? MatchFaceToDocument { get; set; }

        [JsonProperty("flp")]
        public FaceLivenessProviders? FaceLivenessProvider { get; set; }

        [JsonProperty("fap")]
        public FaceAuthenticationProviders? FaceAuthenticationProvider { get; set; }

        // ID-related settings

        [JsonProperty("idp")]
        public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }

        public static BioApiSession Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<BioApiSession>(serialized);
        }
    }
}
