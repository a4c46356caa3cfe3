/*
 * Reads a Decrypt response by selecting the Decrypt batch item and taking the Bytes of its
 * byte-string item tagged Data as the Data property.
 */
using System.Collections.Generic;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class DecryptResponsePayload
    {
        public byte[] Data { get; }

        public DecryptResponsePayload(List<ResponseBatchItem> responseItems)
        {
            var item = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.Decrypt);

            Data = KmipUtil.SelectItemByTagRequired<KmipByteStringItem>(item.Payload.Value, KmipTags.Data).Bytes;
        }
    }
}
