/*
 * Symmetric key structure whose Value holds exactly one child, the SymmetricKeyBlock in KeyBlock.
 * That block supplies the format, the key material, the algorithm and the bit length.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    using MessageObjects;

    public class SymmetricKey :
        KmipStructureItem<KmipObject>
    {
        [JsonIgnore] public SymmetricKeyBlock KeyBlock { get; set; }

        public override List<KmipObject> Value
        {
            get
            {
                return new List<KmipObject>
                {
                    KeyBlock
                };
            }
        }

        public SymmetricKey() :
            base(KmipTags.SymmetricKey)
        {
        }
    }
}
