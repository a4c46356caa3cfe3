/*
 * Declares a secret key block that hands its raw key bytes unchanged to the SecretDataKeyBlock
 * base constructor.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    public class SecretKeyBlock : SecretDataKeyBlock
    {
        public SecretKeyBlock(byte[] keyValue) : base(keyValue)
        {
        }

    }
}
