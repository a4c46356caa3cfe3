/*
 * Reads the result of an encrypt operation from the response batch items: the ciphertext is looked
 * up as a required item, while the IV, counter or nonce is optional.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class EncryptResponsePayload
    {
        public byte[] EncryptedData { get; }
        public byte[] IvCounterNonce { get; }

        public EncryptResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
            // desserializar os itens de resposta Kmip

            var encryptResponsePayload = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.Encrypt);

            EncryptedData = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipByteStringItem>(encryptResponsePayload.Payload.Value, KmipTags.Data).Bytes;
            // Stays null when the response carries no IVCounterNonce item, because this lookup is
            // the non-required variant and its result is dereferenced with ?.
            IvCounterNonce = KmipUtil.SelectItemByTag<Kmip.MessageObjects.KmipByteStringItem>(encryptResponsePayload.Payload.Value, KmipTags.IVCounterNonce)?.Bytes;
        }
    }
}
