/*
 * Reads a Create response by selecting the Create batch item and taking the text string tagged
 * UniqueIdentifier from its payload; the identifier is the only value kept.
 */
using System.Collections.Generic;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class CreateResponsePayload
    {
        public string UniqueIdentifier { get; set; }

        public CreateResponsePayload(List<ResponseBatchItem> responseItems)
        {
            var item = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.Create);

            UniqueIdentifier = KmipUtil.SelectItemByTagRequired<KmipTextStringItem>(item.Payload.Value, KmipTags.UniqueIdentifier).Value;
        }
    }
}
