/*
 * Checks an Activate response by passing the batch items to KmipUtil.SelectItemByOperation; the
 * returned item is discarded, so no data is kept.
 */
using System.Collections.Generic;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class ActivateResponsePayload
    {
        public ActivateResponsePayload(List<ResponseBatchItem> responseItems)
        {
            KmipUtil.SelectItemByOperation(responseItems, KmipOperations.Activate);
        }
    }
}
