/*
 * An ApiSession subtype that identifies a biometric session by session id and subscription id.
 * Deserialize reads it from JSON keyed by the property names.
 */
using System;
using Melsano.TelreTo.Api;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes.Bio
{
    public class BioSessionCompleteTicket : ApiSession
    {
        public Guid SessionId { get; set; }

        public Guid SubscriptionId { get; set; }

        public static BioSessionCompleteTicket Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<BioSessionCompleteTicket>(serialized);
        }
    }
}
