/*
 * Builds a GetAttributes request payload: the object's unique identifier first, then one
 * AttributeName text item for each requested name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetAttributesRequestPayload : RequestPayload
    {
        [JsonIgnore]
        public string UniqueIdentifier { get; set; }

        [JsonIgnore]
        public List<string> AttributeNames { get; set; }

        public override List<Kmip.MessageObjects.KmipObject> Value
        {
            get
            {
                var value = new List<Kmip.MessageObjects.KmipObject>()
                {
                    new Kmip.MessageObjects.KmipTextStringItem(KmipTags.UniqueIdentifier, UniqueIdentifier)
                };

                // AttributeNames must be set before Value is read, because it is used without a
                // null check; an empty list sends only the identifier.
                var attributeNames = AttributeNames.ConvertAll(n => new Kmip.MessageObjects.KmipTextStringItem(KmipTags.AttributeName, n));
                value.AddRange(attributeNames);

                return value;
            }
        }
    }
}
