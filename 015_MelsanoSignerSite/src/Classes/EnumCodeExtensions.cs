using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Short forms of the engine's helpers the queries and services call on values.
/// </summary>
public static class EnumCodeExtensions
{
    /// <summary>
    /// The [Code] the entity stores for this enum value.
    /// </summary>
    public static string GetCode<T>(this T value) where T : struct, Enum => EnumEncoding.GetCode(value);

    /// <summary>
    /// The enum value of a stored [Code]; null when nothing is stored.
    /// </summary>
    public static T? ToNullableEnum<T>(this string code) where T : struct, Enum
        => code is null ? null : EnumEncoding.GetValue<T>(code);

    /// <summary>
    /// The date in the instance's default time zone (GeneralConfig).
    /// </summary>
    public static DateTimeOffset ToDefaultTimeZone(this DateTimeOffset date, GeneralConfig generalConfig)
        => EngineUtil.ConvertToDefaultTimeZone(date, generalConfig);

    public static DateTimeOffset ToDefaultTimeZone(this DateTimeOffset date, Microsoft.Extensions.Options.IOptions<GeneralConfig> generalConfig)
        => EngineUtil.ConvertToDefaultTimeZone(date, generalConfig);
}
