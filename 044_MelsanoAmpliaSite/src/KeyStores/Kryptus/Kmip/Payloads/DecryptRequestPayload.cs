/*
 * Decrypt request body. Value always starts with UniqueIdentifier as a text string. It then
 * appends only the optional parts that are non-null, keeping the order identifier, cryptographic
 * parameters, data, IV/counter/nonce.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class DecryptRequestPayload :
        RequestPayload
    {
        [JsonIgnore]
        public string UniqueIdentifier { get; set; }
        [JsonIgnore]
        public StructureObjects.CryptographicParameters? CryptographicParameters { get; set; }
        [JsonIgnore]
        public byte[] Data { get; set; }
        [JsonIgnore]
        public byte[]? IvCounterNonce { get; set; }

        public override List<KmipObject> Value
        {
            get
            {
                var ret = new List<KmipObject>
                {
                    new KmipTextStringItem(KmipTags.UniqueIdentifier, UniqueIdentifier)
                };

                // The parameters object is itself a KMIP structure tagged CryptographicParameters,
                // so it is added as is rather than wrapped.
                if (CryptographicParameters != null)
                {
                    ret.Add(CryptographicParameters);
                }

                // With Data unset, the request carries no Data item at all rather than an empty
                // byte string.
                if (Data != null)
                {
                    ret.Add(new KmipByteStringItem(KmipTags.Data, Data));
                }

                if (IvCounterNonce != null)
                {
                    ret.Add(new KmipByteStringItem(KmipTags.IVCounterNonce, IvCounterNonce));
                }

                return ret;
            }
        }
    }
}
