/*
 * Builds the payload of an encrypt request from a key identifier plus optional cryptographic
 * parameters, data and IV, counter or nonce. Value is rebuilt on every read: the identifier item
 * always comes first, and each optional part is appended only when it is not null, in a fixed
 * order.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class EncryptRequestPayload : RequestPayload
    {
        [JsonIgnore]
        public string UniqueIdentifier { get; set; }

        [JsonIgnore]
        public StructureObjects.CryptographicParameters CryptographicParameters { get; set; }

        [JsonIgnore]
        public byte[] Data { get; set; }

        [JsonIgnore]
        public byte[] IvCounterNonce { get; set; }

        public override List<Kmip.MessageObjects.KmipObject> Value
        {
            get
            {
                var value = new List<Kmip.MessageObjects.KmipObject>()
                {
                    new Kmip.MessageObjects.KmipTextStringItem(KmipTags.UniqueIdentifier, UniqueIdentifier)
                };

                // A null part is left out entirely rather than sent as an empty item; for example,
                // with only Data set, Value holds two items.
                if (CryptographicParameters != null)
                {
                    value.Add(CryptographicParameters);
                }
                if (Data != null)
                {
                    value.Add(new Kmip.MessageObjects.KmipByteStringItem(KmipTags.Data, Data));
                }

                if (IvCounterNonce != null)
                {
                    value.Add(new Kmip.MessageObjects.KmipByteStringItem(KmipTags.IVCounterNonce, IvCounterNonce));
                }

                return value;
            }
        }
    }
}
