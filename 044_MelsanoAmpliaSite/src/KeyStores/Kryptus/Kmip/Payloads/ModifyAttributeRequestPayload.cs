/*
 * Builds a ModifyAttribute request payload on each read of Value: the target object's unique
 * identifier, followed by the attribute to set, which is added as a KMIP object in its own right.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class ModifyAttributeRequestPayload : RequestPayload
    {
        [JsonIgnore]
        public string UniqueIdentifier { get; set; }

        [JsonIgnore]
        public Attributes.KmipAttribute Attribute { get; set; }

        public override List<Kmip.MessageObjects.KmipObject> Value
        {
            get
            {
                return new List<Kmip.MessageObjects.KmipObject>()
                {
                    new Kmip.MessageObjects.KmipTextStringItem(KmipTags.UniqueIdentifier, UniqueIdentifier),
                    Attribute,
                };
            }
        }
    }
}
