/*
 * Derives a key's type and size from a GetAttributes response. The constructor gathers every
 * Attribute structure in the payload and finds the one whose AttributeName matches
 * CryptographicAlgorithm. It maps that enumeration value onto an API key type, then finds the
 * CryptographicLength structure and reads its integer as the key size. Only AES and RSA are
 * accepted.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetKeyAttributesResponsePayload
    {
        #region "Properties"

        public Api.KeyTypes KeyType { get; set; }
        public int KeySize { get; set; }

        #endregion
        #region "Constructor"

        public GetKeyAttributesResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
            # region "Recupera tipo chave e tamanho chave"
            var getKeyResponseBatchItem = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.GetAttributes);

            var batchItemAttributeStructures = KmipUtil.SelectItemsByTag<Kmip.MessageObjects.KmipStructureItem<Kmip.MessageObjects.KmipObject>>(getKeyResponseBatchItem.Payload.Value, KmipTags.Attribute);
            // Attribute names are matched as strings, so the enum member is first turned into its
            // code with EnumEncoding.GetCode.
            var cryptographicAlgorithmStructItem = KmipUtil.SelectStructureByTagStringValue(batchItemAttributeStructures, KmipTags.AttributeName, Melsano.Spa.Engine.EnumEncoding.GetCode(KmipAttributeNames.CryptographicAlgorithm));
            KmipCryptographicAlgorithms cryptographicAlgorithm = KmipUtil.ParseEnumeration<KmipCryptographicAlgorithms>(KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipEnumerationItem>(cryptographicAlgorithmStructItem.Value, KmipTags.AttributeValue));

            switch (cryptographicAlgorithm)
            {
                case KmipCryptographicAlgorithms.AES:
                    KeyType = Api.KeyTypes.AesCryptography;
                    break;
                case KmipCryptographicAlgorithms.RSA:
                    KeyType = Api.KeyTypes.RsaCryptography;
                    break;
                // Any other algorithm ends construction with NotSupportedException, so the length
                // attribute is never read for it.
                default:
                    throw new System.NotSupportedException($"Unsupported cryptographic algorithm: {cryptographicAlgorithm}");
            }

            var cryptographicLengthStructItem = KmipUtil.SelectStructureByTagStringValue(batchItemAttributeStructures, KmipTags.AttributeName, Melsano.Spa.Engine.EnumEncoding.GetCode(KmipAttributeNames.CryptographicLength));
            // The integer value goes through Convert.ToInt32; for example, an RSA key reported
            // with a length of 2048 gives KeySize 2048.
            KeySize = System.Convert.ToInt32(KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipIntegerItem>(cryptographicLengthStructItem.Value, KmipTags.AttributeValue).Value);

            #endregion
        }

        #endregion
    }
}
