/*
 * Key information structure that fixes its tag to EncryptionKeyInformation; all of its content
 * comes from KeyInformation.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    public class EncryptionKeyInformation : KeyInformation
    {
        public EncryptionKeyInformation() :
            base(KmipTags.EncryptionKeyInformation)
        {
        }
    }
}
