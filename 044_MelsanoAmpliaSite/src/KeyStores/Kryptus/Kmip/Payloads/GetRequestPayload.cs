/*
 * Builds the request payload of a KMIP Get. The object's unique identifier is always sent, and the
 * optional key format, wrap type, compression type and key wrapping specification are appended
 * only when set. Value rebuilds the list on every read, so changes to the properties between reads
 * show up in the next list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetRequestPayload : RequestPayload
    {
        [JsonIgnore]
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// Nullable, so leaving it null omits the item instead of sending a default enumeration
        /// value.
        /// </summary>
        [JsonIgnore]
        public KmipKeyFormatTypes? KeyFormatType { get; set; }

        [JsonIgnore]
        public KmipKeyWrapTypes? KeyWrapType { get; set; }

        [JsonIgnore]
        public KmipKeyCompressionTypes? KeyCompressionType { get; set; }

        [JsonIgnore]
        public StructureObjects.KeyWrappingSpecification KeyWrappingSpecification { get; set; }

        public override List<Kmip.MessageObjects.KmipObject> Value
        {
            get
            {
                var value = new List<Kmip.MessageObjects.KmipObject>()
                {
                    new Kmip.MessageObjects.KmipTextStringItem(KmipTags.UniqueIdentifier, UniqueIdentifier)
                };

                // Optional items are appended in a fixed order (format, wrap type, compression,
                // then wrapping specification), so with only KeyWrapType set, Value holds two
                // items.
                if (KeyFormatType.HasValue)
                {
                    value.Add(new Kmip.MessageObjects.KmipEnumerationItem(KmipTags.KeyFormatType, KeyFormatType));
                }

                if (KeyWrapType.HasValue)
                {
                    value.Add(new Kmip.MessageObjects.KmipEnumerationItem(KmipTags.KeyWrapType, KeyWrapType));
                }

                if (KeyCompressionType.HasValue)
                {
                    value.Add(new Kmip.MessageObjects.KmipEnumerationItem(KmipTags.KeyCompressionType, KeyCompressionType));
                }

                if (KeyWrappingSpecification != null)
                {
                    value.Add(KeyWrappingSpecification);
                }

                return value;
            }
        }
    }
}
