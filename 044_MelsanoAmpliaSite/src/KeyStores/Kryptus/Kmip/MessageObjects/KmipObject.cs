namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

using Newtonsoft.Json;

/// <summary>
/// Base for every message element; Tag is serialized by its enum name, and Name is left out when
/// null.
/// </summary>
public abstract class KmipObject
{
    [JsonIgnore]
    public virtual KmipTags Tag { get; internal set; }

    [JsonProperty("tag", Order = 0)]
    internal string TagString => Tag.ToString();

    [JsonProperty("name", Order = 1, NullValueHandling = NullValueHandling.Ignore)]
    public string? Name { get; set; }
}

/// <summary>
/// Abstraction of KMIP item values in raw format, for deserializing only.
/// This class is needed for deserialization because the .NET deserializers does not support
/// polymorphic elements and abstract class inheritance.
/// </summary>
public class KmipRawObject
{
    [JsonProperty("tag")]
    public string? Tag { get; set; }

    [JsonProperty("type")]
    public string? Type { get; set; }

    [JsonProperty("name")]
    public string? Name { get; set; }

    [JsonProperty("value")]
    public object? Value { get; set; }
}
