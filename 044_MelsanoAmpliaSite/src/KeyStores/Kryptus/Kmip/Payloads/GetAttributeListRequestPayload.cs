/*
 * Builds the request payload for listing an object's attribute names; the only item it sends is
 * the object's unique identifier, rebuilt on each read of Value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetAttributeListRequestPayload : RequestPayload
    {
        [JsonIgnore]
        public string UniqueIdentifier { get; set; }

        public override List<Kmip.MessageObjects.KmipObject> Value
        {
            get
            {
                return new List<Kmip.MessageObjects.KmipObject>()
                {
                    new Kmip.MessageObjects.KmipTextStringItem(KmipTags.UniqueIdentifier, UniqueIdentifier)
                };
            }
        }
    }
}
