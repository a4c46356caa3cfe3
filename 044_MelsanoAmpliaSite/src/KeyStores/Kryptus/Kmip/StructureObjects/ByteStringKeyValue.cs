/*
 * Key value that holds raw key material. Value yields a single byte-string item tagged
 * KeyMaterial, and the structure itself carries the KeyValue tag set by its abstract base.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    using MessageObjects;

    public class ByteStringKeyValue :
        KeyValue
    {
        [JsonIgnore] public byte[] KeyMaterial { get; set; }

        public override List<KmipObject> Value
        {
            get
            {
                return new List<KmipObject>
                {
                    new KmipByteStringItem(KmipTags.KeyMaterial, KeyMaterial)
                };
            }
        }

        public ByteStringKeyValue(byte[] key)
        {
            KeyMaterial = key;
        }
    }
}
