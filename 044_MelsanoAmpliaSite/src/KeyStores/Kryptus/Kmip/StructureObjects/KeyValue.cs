/*
 * Abstract base that tags every key-value structure KeyValue; subclasses supply Value.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    using MessageObjects;

    public abstract class KeyValue :
        KmipStructureItem<KmipObject>
    {
        protected KeyValue() :
            base(KmipTags.KeyValue)
        {
        }
    }
}
