/*
 * Base for key-information structures whose tag is chosen by the subclass. Value always emits
 * UniqueIdentifier as a text string followed by the CryptographicParameters structure. There are
 * no null checks, so a null CryptographicParameters goes into the list as null.
 */
using System.Collections.Generic;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    public abstract class KeyInformation : KmipStructureItem<KmipObject>
    {
        [JsonIgnore] public string UniqueIdentifier { get; set; }
        [JsonIgnore] public CryptographicParameters CryptographicParameters { get; set; }

        public override List<KmipObject> Value
        {
            get
            {
                return new List<KmipObject>
                {
                    new KmipTextStringItem(KmipTags.UniqueIdentifier, UniqueIdentifier),
                    CryptographicParameters
                };
            }
        }

        protected KeyInformation(KmipTags tag) : base(tag)
        {
        }
    }
}
