/*
 * Create Key Pair request body built from three attribute lists. Value always emits three
 * TemplateAttribute structures, tagged common, private-key and public-key, in that order. Each
 * list starts empty, so a caller that adds nothing still sends all three structures with no
 * attributes. A caller that assigns null passes null on to TemplateAttribute.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class CreateKeyPairRequestPayload :
        RequestPayload
    {
        [JsonIgnore] public List<KmipAttribute> CommonTemplateAttributes { get; set; } = new List<KmipAttribute>();
        [JsonIgnore] public List<KmipAttribute> PrivateKeyTemplateAttributes { get; set; } = new List<KmipAttribute>();
        [JsonIgnore] public List<KmipAttribute> PublicKeyTemplateAttributes { get; set; } = new List<KmipAttribute>();

        public override List<KmipObject> Value => new List<KmipObject>
        {
            new TemplateAttribute(KmipTags.CommonTemplateAttribute, CommonTemplateAttributes),
            new TemplateAttribute(KmipTags.PrivateKeyTemplateAttribute, PrivateKeyTemplateAttributes),
            new TemplateAttribute(KmipTags.PublicKeyTemplateAttribute, PublicKeyTemplateAttributes)
        };
    }
}
