/*
 * Key information structure tagged MACSignatureKeyInformation; its fields and serialization come
 * from KeyInformation.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    public class MacSignatureKeyInformation : KeyInformation
    {
        public MacSignatureKeyInformation() :
            base(KmipTags.MACSignatureKeyInformation)
        {
        }
    }
}
