/*
 * Key wrapping specification structure. Value emits, in this order, the wrapping method, the
 * encryption key information, the MAC/signature key information, every attribute name, and then
 * the encoding option. The two key-information entries are added even when they are null.
 */
using System.Collections.Generic;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    public class KeyWrappingSpecification :
        KmipStructureItem<KmipObject>
    {
        [JsonIgnore] public KmipWrappingMethods WrappingMethod { get; set; }
        [JsonIgnore] public EncryptionKeyInformation EncryptionKeyInformation { get; set; }
        [JsonIgnore] public MacSignatureKeyInformation MacSignatureKeyInformation { get; set; }
        [JsonIgnore] public List<AttributeName> AttributeNames { get; set; }
        [JsonIgnore] public KmipEncodingOptions EncodingOption { get; set; }


        public override List<KmipObject> Value
        {
            get
            {
                var ret = new List<KmipObject>
                {
                    new KmipEnumerationItem(KmipTags.WrappingMethod, WrappingMethod),
                    EncryptionKeyInformation,
                    MacSignatureKeyInformation,
                };
                // AttributeNames has no initializer, so it must be assigned, even if only an empty
                // list, before Value is read. List.AddRange throws ArgumentNullException on null.
                ret.AddRange(AttributeNames);

                ret.Add(new KmipEnumerationItem(KmipTags.EncodingOption, EncodingOption));

                return ret;
            }
        }

        public KeyWrappingSpecification() :
            base(KmipTags.KeyWrappingSpecification)
        {
        }
    }
}
