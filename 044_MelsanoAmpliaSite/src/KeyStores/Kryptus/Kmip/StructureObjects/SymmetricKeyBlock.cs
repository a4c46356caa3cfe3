/*
 * Key block of format KnetSymmetricKey, built from raw bytes and an algorithm.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    public class SymmetricKeyBlock :
        KeyBlock
    {
        public SymmetricKeyBlock(byte[] keyValue, KmipCryptographicAlgorithms cryptographicAlgorithm)
        {
            KeyFormatType = KmipKeyFormatTypes.KnetSymmetricKey;
            CryptographicAlgorithm = cryptographicAlgorithm;
            // Length is in bits: a 32-byte key gives 32 * 8 = 256. A null array throws
            // NullReferenceException here.
            CryptographicLength = keyValue.Length * 8;
            PlainKeyValue = new ByteStringKeyValue(keyValue);
        }
    }
}
