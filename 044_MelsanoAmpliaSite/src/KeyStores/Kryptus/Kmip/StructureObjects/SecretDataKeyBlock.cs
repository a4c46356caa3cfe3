/*
 * Key block of format KnetSecretData. The given bytes go into WrappedKeyValue, and the algorithm
 * and length stay unset.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    public class SecretDataKeyBlock :
        KeyBlock
    {
        public SecretDataKeyBlock(byte[] keyValue)
        {
            KeyFormatType = KmipKeyFormatTypes.KnetSecretData;
            WrappedKeyValue = keyValue;
        }
    }
}
