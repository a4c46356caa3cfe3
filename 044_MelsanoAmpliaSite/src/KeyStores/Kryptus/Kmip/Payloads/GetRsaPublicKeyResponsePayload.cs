/*
 * Turns a KMIP Get response for an RSA public key into an RSAPublicKey. The constructor walks the
 * nested PublicKey, KeyBlock, KeyValue and KeyMaterial structures. It throws KryptusKmipException
 * as soon as the object type, key format or algorithm differs from a public key in transparent RSA
 * format. The modulus and public exponent arrive as hex strings and become byte arrays, with
 * leading zero bytes removed, for RSAParameters.
 */
using Melsano.Pki;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetRsaPublicKeyResponsePayload
    {
        public RSAPublicKey PublicKey { get; }

        public GetRsaPublicKeyResponsePayload(List<Kmip.MessageObjects.ResponseBatchItem> responseItems)
        {
            var getResponseBatchItem = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.Get);

            var objectType = KmipUtil.ParseEnumeration<KmipObjectTypes>(KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipEnumerationItem>(getResponseBatchItem.Payload.Value, KmipTags.ObjectType));
            // The checks run from the outside in, so the first mismatch decides the message; a
            // secret data response, for example, fails here before any key material is read.
            if (objectType != KmipObjectTypes.PublicKey)
                throw new KryptusKmipException("Object Type in RSA public key response payload key block is not a PublicKey.");
            var publicKeyStructure = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipStructureItem<Kmip.MessageObjects.KmipObject>>(getResponseBatchItem.Payload.Value, KmipTags.PublicKey);

            var keyBlockStructure = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipStructureItem<Kmip.MessageObjects.KmipObject>>(publicKeyStructure.Value, KmipTags.KeyBlock);
            var keyFormatType = KmipUtil.ParseEnumeration<KmipKeyFormatTypes>(KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipEnumerationItem>(keyBlockStructure.Value, KmipTags.KeyFormatType));
            if (keyFormatType != KmipKeyFormatTypes.TransparentRSAPublicKey)
                throw new KryptusKmipException("Format Type in RSA public key response payload key block is not TransparentRSAPublicKey.");

            var keyCryptographicAlgorithm = KmipUtil.ParseEnumeration<KmipCryptographicAlgorithms>(KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipEnumerationItem>(keyBlockStructure.Value, KmipTags.CryptographicAlgorithm));
            if (keyCryptographicAlgorithm != KmipCryptographicAlgorithms.RSA)
                throw new KryptusKmipException("Cryptographic Algorithm in RSA public key response payload key block is not RSA.");

            var keyValue = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipStructureItem<Kmip.MessageObjects.KmipObject>>(keyBlockStructure.Value, KmipTags.KeyValue);
            var keyMaterial = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipStructureItem<Kmip.MessageObjects.KmipObject>>(keyValue.Value, KmipTags.KeyMaterial);

            // Both values are read as strings from the big-integer items and decoded by
            // decodeInteger below.
            var modulus = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipBigIntegerItem>(keyMaterial.Value, KmipTags.Modulus).Value;
            var publicExponent = KmipUtil.SelectItemByTagRequired<Kmip.MessageObjects.KmipBigIntegerItem>(keyMaterial.Value, KmipTags.PublicExponent).Value;

            var publicKeyParameters = new RSAParameters
            {
                Modulus = decodeInteger(modulus),
                Exponent = decodeInteger(publicExponent)
            };

            PublicKey = new RSAPublicKey(publicKeyParameters);
        }

        /// <summary>
        /// Decodes the hex with PkiUtil.DecodeHexString, then drops leading zero bytes; for
        /// example, "00010001" becomes 01 00 01. A kept leading zero would make the array one byte
        /// longer than the key, such as 257 bytes for a 2048-bit modulus. An all-zero value yields
        /// an empty array.
        /// </summary>
        private static byte[] decodeInteger(string value)
        {
            return PkiUtil.DecodeHexString(value).SkipWhile(b => b == 0).ToArray();
        }
    }
}
