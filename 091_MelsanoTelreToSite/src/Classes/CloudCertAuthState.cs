using Newtonsoft.Json;
using System;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// State of the challenge-response for certificate authentication in-band through the CloudSr. This instance
    /// is used by the CloudSR callback to determine which signature request is being authenticated and its token.
    /// </summary>
    public class CloudCertAuthState
    {
        /// <summary>
        /// The token of the signature request/document.
        /// </summary>
        [JsonProperty("t")]
        public string Token { get; set; }

        /// <summary>
        /// The subscription ID of the signature request/document.
        /// </summary>
        [JsonProperty("s")]
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// The language to display strings in.
        /// </summary>
        [JsonProperty("l")]
        public string Language { get; set; }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <returns>String containing the serialized object.</returns>
        public string Serialize()
        {
            // Property names are shortened to one letter through JsonProperty, which keeps the
            // state string small when it is carried through the CloudSR round trip. Renaming those
            // attributes breaks deserialization of states already issued.
            return JsonConvert.SerializeObject(this);
        }


        /// <summary>
        /// Deserializes an object from it string representation.
        /// </summary>
        /// <param name="s">The serialized object.</param>
        /// <returns>The deserialized object</returns>
        public static CloudCertAuthState Deserialize(string s)
        {
            // An input of "null" yields null. Malformed JSON throws JsonException, which is not
            // caught here.
            return JsonConvert.DeserializeObject<CloudCertAuthState>(s);
        }
    }
}
