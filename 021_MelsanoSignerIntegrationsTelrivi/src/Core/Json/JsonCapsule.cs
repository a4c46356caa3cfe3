/*
 * Wraps a serialized payload in a two-field JSON envelope whose "type" tag names the payload
 * format, and converts that envelope to UTF-8 bytes and back. Encapsulate takes the tag and the
 * JSON string from the payload itself, so the payload text is stored as an escaped string inside
 * the outer object rather than as nested JSON. Decapsulate undoes only the outer layer and leaves
 * the caller to choose a deserializer by tag.
 */
using Newtonsoft.Json;
using System;
using System.Text;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Core.Json
{
    /// <summary>
    /// Represents a serializable capsule containing JSON objects that defines the type and corresponding 
    /// serialized data of the session model.
    /// </summary>
    internal class JsonCapsule
    {
        [Newtonsoft.Json.JsonProperty("type")]
        public string? DataType { get; private set; }
        [Newtonsoft.Json.JsonProperty("data")]
        public string? SerializedData { get; private set; }

        public string Serialize() => JsonConvert.SerializeObject(this);

        public static byte[] Encapsulate<T>(T data)
            where T : ISerializableData
        {
            var capsule = new JsonCapsule
            {
                DataType = data.GetDataTypeString(),
                SerializedData = data.Serialize()
            };
            return Encoding.UTF8.GetBytes(capsule.Serialize());
        }
        public static (string? CapsuleType, string? SerializedData) Decapsulate(byte[] capsule)
        {
            if (capsule == null)
                throw new ArgumentNullException(nameof(capsule));
            string capsuleStr = Encoding.UTF8.GetString(capsule);
            var jsonCapsule = JsonConvert.DeserializeObject<JsonCapsule>(capsuleStr);
            return (jsonCapsule.DataType, jsonCapsule.SerializedData);
        }
    }
}
