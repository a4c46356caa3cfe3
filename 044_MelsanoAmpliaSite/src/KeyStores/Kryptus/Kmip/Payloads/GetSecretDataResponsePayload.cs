/*
 * Extracts secret bytes and their secret data type from a KMIP Get response. The constructor
 * requires the object type to be SecretData and the key block's format to be KnetSecretData, and
 * throws KryptusKmipException otherwise. The bytes are read from the key block's KeyValue item.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetSecretDataResponsePayload
    {
        public byte[] SecretData { get; }

        public KmipSecretDataTypes SecretDataType { get; }

        public GetSecretDataResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
            var getResponseBatchItem = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.Get);

            var objectType = KmipUtil.ParseEnumeration<KmipObjectTypes>(KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipEnumerationItem>(getResponseBatchItem.Payload.Value, KmipTags.ObjectType));
            if (objectType != KmipObjectTypes.SecretData)
                throw new KryptusKmipException("Object Type in secret data response payload key block is not SecretData.");

            var secretDataStructure = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipStructureItem<Kmip.MessageObjects.KmipObject>>(getResponseBatchItem.Payload.Value, KmipTags.SecretData);
            // SecretDataType sits directly in the SecretData structure, while the format and the
            // bytes come from the KeyBlock nested inside it.
            SecretDataType = KmipUtil.ParseEnumeration<KmipSecretDataTypes>(KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipEnumerationItem>(secretDataStructure.Value, KmipTags.SecretDataType));

            var keyBlockStructure = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipStructureItem<Kmip.MessageObjects.KmipObject>>(secretDataStructure.Value, KmipTags.KeyBlock);

            var keyFormatType = KmipUtil.ParseEnumeration<KmipKeyFormatTypes>(KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipEnumerationItem>(keyBlockStructure.Value, KmipTags.KeyFormatType));
            if (keyFormatType != KmipKeyFormatTypes.KnetSecretData)
                throw new KryptusKmipException("Key format type in secret data response payload key block is not KnetSecretData.");

            // KeyValue is taken here as a plain byte string, unlike the RSA public key response,
            // where KeyValue is a structure that holds key material.
            SecretData = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipByteStringItem>(keyBlockStructure.Value, KmipTags.KeyValue).Bytes;
        }
    }
}
