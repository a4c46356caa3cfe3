using System;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage;

/// <summary>
/// Used when serializing raw request/response JSON to storage. Replaces byte[] properties with a short
/// "[binary, N bytes]" placeholder so the serialized blob is human-readable and compact.
/// 
/// This converter is write-only; attempting to deserialize input that contains the placeholder string will
/// produce a format error from Newtonsoft (byte[] members require a JSON array).
/// </summary>
public class BinaryFieldPlaceholderJsonConverter : JsonConverter
{
    /// <summary>
    /// Reading is disabled so Newtonsoft never routes byte[] input through ReadJson.
    /// </summary>
    public override bool CanRead => false;

    /// <summary>
    /// Only exact byte[] members are replaced; other collections of bytes serialize normally.
    /// </summary>
    public override bool CanConvert(Type objectType) => objectType == typeof(byte[]);

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // A null array stays JSON null; for example, a 2048-byte image becomes "[binary, 2048
        // bytes]".
        writer.WriteValue(value == null ? null : $"[binary, {((byte[])value).Length} bytes]");
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        throw new NotSupportedException("BinaryFieldPlaceholderJsonConverter is write-only.");
    }
}
