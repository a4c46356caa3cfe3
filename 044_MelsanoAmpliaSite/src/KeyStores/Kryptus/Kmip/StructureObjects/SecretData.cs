/*
 * Secret data structure: Value emits SecretDataType as an enumeration, then the
 * SecretDataKeyBlock, whose KeyBlock Value supplies the format type and the bytes. KeyBlock has no
 * default, so an unset block enters the list as null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    using MessageObjects;

    public class SecretData :
        KmipStructureItem<KmipObject>
    {
        [JsonIgnore] public KmipSecretDataTypes SecretDataType { get; set; }
        [JsonIgnore] public SecretDataKeyBlock KeyBlock { get; set; }


        public override List<KmipObject> Value
        {
            get
            {
                return new List<KmipObject>
                {
                    new KmipEnumerationItem(KmipTags.SecretDataType, SecretDataType),
                    KeyBlock
                };
            }
        }

        public SecretData() :
            base(KmipTags.SecretData)
        {
        }
    }
}
