/*
 * Base for key blocks tagged KeyBlock; subclasses fill the properties in their constructors and
 * Value serializes them. KeyFormatType always comes first. Each optional part follows only when
 * present: the wrapped bytes, then the plain key value, then the algorithm, then the length.
 */
using System.Collections.Generic;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    public abstract class KeyBlock : KmipStructureItem<KmipObject>
    {
        [JsonIgnore] public KmipKeyFormatTypes KeyFormatType { get; set; }
        [JsonIgnore] public byte[]? WrappedKeyValue { get; set; }
        [JsonIgnore] public KeyValue? PlainKeyValue { get; set; }
        [JsonIgnore] public KmipCryptographicAlgorithms? CryptographicAlgorithm { get; set; }
        [JsonIgnore] public int? CryptographicLength { get; set; }

        public override List<KmipObject> Value
        {
            get
            {
                var ret = new List<KmipObject>
                {
                    new KmipEnumerationItem(KmipTags.KeyFormatType, KeyFormatType)
                };

                // Raw bytes here and a KeyValue structure below both carry the KeyValue tag.
                // SecretDataKeyBlock sets the bytes; SymmetricKeyBlock sets the structure.
                if (WrappedKeyValue != null)
                {
                    ret.Add(new KmipByteStringItem(KmipTags.KeyValue, WrappedKeyValue));
                }

                if (PlainKeyValue != null)
                {
                    ret.Add(PlainKeyValue);
                }

                if (CryptographicAlgorithm.HasValue)
                {
                    ret.Add(new KmipEnumerationItem(KmipTags.CryptographicAlgorithm, CryptographicAlgorithm.Value));
                }

                // The length is written as an integer item; SymmetricKeyBlock sets it to the key
                // size in bits.
                if (CryptographicLength.HasValue)
                {
                    ret.Add(new KmipIntegerItem(KmipTags.CryptographicLength, CryptographicLength.Value));
                }

                return ret;
            }
        }

        protected KeyBlock() :
            base(KmipTags.KeyBlock)
        {
        }
    }
}
