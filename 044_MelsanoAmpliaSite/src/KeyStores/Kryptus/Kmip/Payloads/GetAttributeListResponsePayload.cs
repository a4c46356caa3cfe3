/*
 * Extracts the attribute names from a GetAttributeList response.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetAttributeListResponsePayload
    {
        public List<string> AttributeNames { get; }

        public GetAttributeListResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
            var getAttributeListResponseBatchItem = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.GetAttributeList);
            // Keeps every AttributeName item in payload order and casts each one to a text string;
            // other tags are skipped, and the list is empty when none are present.
            AttributeNames = getAttributeListResponseBatchItem.Payload.Value.FindAll(o => o.Tag == KmipTags.AttributeName)
                .ConvertAll(o => KmipUtil.Cast<Kmip.MessageObjects.KmipTextStringItem>(o).Value);
        }
    }
}
