/*
 * Typed KMIP items that serialize through Newtonsoft.Json as tag, name, type and value, in that
 * order, joining the tag and name from KmipObject with the type and value declared here. Each
 * concrete subclass fixes its item type and converts its constructor argument into the stored
 * form: enum names, hex text, seconds as a TimeSpan, or UTC text for dates. Structure items hold a
 * list of child objects, and nesting them builds the whole message tree.
 */
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using System.Globalization;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

public abstract class KmipItem<TValue> : KmipObject
{
    public KmipItem(KmipTags tag, TValue value)
    {
        Tag = tag;
        Value = value;
    }

    public KmipItem(KmipTags tag)
    {
        Tag = tag;
    }

    /// <summary>
    /// Null in the base, so an item that does not override this omits the "type" field, because
    /// TypeString is skipped when null.
    /// </summary>
    [JsonIgnore]
    public virtual KmipItemTypes? Type => null;

    [JsonProperty("type", Order = 2, NullValueHandling = NullValueHandling.Ignore)]
    internal string? TypeString => Type?.ToString();

    [JsonProperty("value", Order = 3)]
    public virtual TValue? Value { get; }
}

public class KmipIntegerItem : KmipItem<long>
{
    public override KmipItemTypes? Type { get; } = KmipItemTypes.Integer;

    public KmipIntegerItem(KmipTags tag, long value) : base(tag, value) { }
}

public class KmipTextStringItem : KmipItem<string>
{
    public override KmipItemTypes? Type { get; } = KmipItemTypes.TextString;

    public KmipTextStringItem(KmipTags tag, string value) : base(tag, value) { }
}

public class KmipBooleanItem : KmipItem<bool>
{
    public override KmipItemTypes? Type { get; } = KmipItemTypes.Boolean;

    public KmipBooleanItem(KmipTags tag, bool value) : base(tag, value) { }
}

public class KmipEnumerationItem : KmipItem<string>
{
    public override KmipItemTypes? Type { get; } = KmipItemTypes.Enumeration;

    /// <summary>
    /// Stores the enum's ToString() text, so the member name rather than its numeric value is
    /// serialized.
    /// </summary>
    public KmipEnumerationItem(KmipTags tag, Enum value) : base(tag, value.ToString()) { }
    public KmipEnumerationItem(KmipTags tag, string value) : base(tag, value) { }
}

public class KmipIntervalItem : KmipItem<TimeSpan>
{
    public override KmipItemTypes? Type => KmipItemTypes.Interval;

    /// <summary>
    /// The value is read as seconds; for example, 90 becomes a TimeSpan of 1 minute 30 seconds.
    /// </summary>
    public KmipIntervalItem(KmipTags tag, long value) : base(tag, TimeSpan.FromSeconds(value)) { }
}

public class KmipStructureItem<TList> : KmipItem<List<TList>>
{
    /// <summary>
    /// Returns the same private list on every read and never null, so callers can add children
    /// after construction; the tag-only constructor starts it empty.
    /// </summary>
    public override List<TList> Value => _value;
    private readonly List<TList> _value = new List<TList>();

    public KmipStructureItem(KmipTags tag) : base(tag) { }

    public KmipStructureItem(KmipTags tag, IEnumerable<TList> values) : base(tag)
    {
        _value.AddRange(values);
    }
}

public class KmipDateTimeItem : KmipItem<string?>
{
    /// <summary>
    /// Serialized as ISO 8601 text in UTC, independent of the current culture.
    /// </summary>
    public override string? Value => DateTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

    /// <summary>
    /// Value is recomputed from this on every read; a DateTime whose Kind is Unspecified is treated
    /// as local time by ToUniversalTime.
    /// </summary>
    public DateTime DateTime { get; }

    public override KmipItemTypes? Type { get; } = KmipItemTypes.DateTime;

    public KmipDateTimeItem(KmipTags tag, DateTime value) : base(tag)
    {
        DateTime = value;
    }
}

public class KmipByteStringItem : KmipItem<string>
{
    [JsonIgnore]
    public byte[] Bytes => EngineUtil.DecodeHexOrBase64String(Value!);

    public override KmipItemTypes? Type { get; } = KmipItemTypes.ByteString;

    public KmipByteStringItem(KmipTags tag, byte[] value) : base(tag, EngineUtil.ConvertToHexString(value)) { }
    public KmipByteStringItem(KmipTags tag, string hexStringValue) : base(tag, hexStringValue) { }
}

public class KmipBigIntegerItem : KmipItem<string>
{
    public override KmipItemTypes? Type { get; } = KmipItemTypes.BigInteger;

    public KmipBigIntegerItem(KmipTags tag, string value) : base(tag, value) { }
}
