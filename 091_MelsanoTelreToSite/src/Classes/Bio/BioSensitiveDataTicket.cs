/*
 * An ApiSession subtype that points to one piece of sensitive biometric data by source id, source
 * kind and data type. None of its properties has a JsonProperty, so Deserialize expects the
 * property names themselves as JSON keys.
 */
using System;
using Melsano.TelreTo.Api;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes.Bio
{
    public class BioSensitiveDataTicket : ApiSession
    {
        public Guid SourceId { get; set; }

        public BioSensitiveDataSources SourceType { get; set; }

        public BioSensitiveDataTypes Type { get; set; }

        public static BioSensitiveDataTicket Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<BioSensitiveDataTicket>(serialized);
        }
    }
}
