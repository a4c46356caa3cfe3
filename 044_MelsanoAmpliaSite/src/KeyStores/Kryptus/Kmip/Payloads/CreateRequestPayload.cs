/*
 * Create request body: Value emits ObjectType as an enumeration, followed by one TemplateAttribute
 * that wraps TemplateAttributes. That list starts empty, so the structure is sent even with no
 * attributes.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class CreateRequestPayload :
        RequestPayload
    {
        [JsonIgnore]
        public KmipObjectTypes ObjectType { get; set; }
        [JsonIgnore]
        public List<KmipAttribute> TemplateAttributes { get; set; } = new List<KmipAttribute>();

        public override List<KmipObject> Value => new List<KmipObject>
        {
            new KmipEnumerationItem(KmipTags.ObjectType, ObjectType),
            new TemplateAttribute(TemplateAttributes)
        };
    }
}
