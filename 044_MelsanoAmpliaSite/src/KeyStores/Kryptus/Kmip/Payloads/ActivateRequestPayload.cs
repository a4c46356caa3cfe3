/*
 * Activate request body: each read of Value builds a fresh list whose only item is
 * UniqueIdentifier as a text string tagged UniqueIdentifier.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class ActivateRequestPayload :
        RequestPayload
    {
        [JsonIgnore] 
        public string UniqueIdentifier { get; set; }

        public override List<KmipObject> Value => new()
        {
            new KmipTextStringItem(KmipTags.UniqueIdentifier, UniqueIdentifier)
        };
    }
}
