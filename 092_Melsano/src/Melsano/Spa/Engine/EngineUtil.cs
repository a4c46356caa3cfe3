using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

namespace Melsano.Spa.Engine;

/// <summary>
/// Helpers shared by the engine and the sites: encodings, digests, time zones, certificates.
/// </summary>
public static partial class EngineUtil
{
    public static string ConvertToHexString(byte[] bytes) => Convert.ToHexString(bytes);

    public static string ConvertToBase64UrlString(this byte[] bytes)
        => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static byte[] ConvertFromBase64UrlString(this string s)
    {
        var b64 = s.Replace('-', '+').Replace('_', '/');
        switch (b64.Length % 4)
        {
            case 2: b64 += "=="; break;
            case 3: b64 += "="; break;
        }
        return Convert.FromBase64String(b64);
    }

    /// <summary>
    /// Decodes a value given either in hexadecimal or in Base64.
    /// </summary>
    public static byte[] DecodeHexOrBase64String(string value)
    {
        if (value.Length % 2 == 0 && Regex.IsMatch(value, "^[0-9a-fA-F]+$"))
        {
            return Convert.FromHexString(value);
        }
        return Convert.FromBase64String(value);
    }

    /// <summary>
    /// SHA-256 digest of the content, as hexadecimal.
    /// </summary>
    public static string ComputeContentDigest(byte[] content) => ConvertToHexString(SHA256.HashData(content));

    public static HashAlgorithm CreateHashAlgorithm(HashAlgorithmName name) => CreateHashAlgorithm(name.Name!);

    public static HashAlgorithm CreateHashAlgorithm(string name) => name.ToUpperInvariant().Replace("-", "") switch
    {
        "MD5" => MD5.Create(),
        "SHA1" => SHA1.Create(),
        "SHA256" => SHA256.Create(),
        "SHA384" => SHA384.Create(),
        "SHA512" => SHA512.Create(),
        _ => throw new NotSupportedException($"Hash algorithm not supported: {name}"),
    };

    public static DateTimeOffset ConvertToDefaultTimeZone(DateTimeOffset date, GeneralConfig generalConfig)
        => TimeZoneInfo.ConvertTime(date, generalConfig.GetDefaultTimeZoneInfo());

    public static DateTimeOffset ConvertToDefaultTimeZone(this DateTimeOffset date, Microsoft.Extensions.Options.IOptions<GeneralConfig> generalConfig)
        => ConvertToDefaultTimeZone(date, generalConfig.Value);

    /// <summary>
    /// The given wall-clock date and time, read in the default time zone.
    /// </summary>
    public static DateTimeOffset CreateDateTimeOffsetInDefaultTimeZone(DateTime dateTime, GeneralConfig generalConfig)
    {
        var tz = generalConfig.GetDefaultTimeZoneInfo();
        var unspecified = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
        return new DateTimeOffset(unspecified, tz.GetUtcOffset(unspecified));
    }

    public static string? RemovePunctuation(this string? s)
        => s == null ? null : new string(s.Where(c => !char.IsPunctuation(c) && !char.IsSymbol(c) && !char.IsWhiteSpace(c)).ToArray());

    /// <summary>
    /// The media type alone (no parameters), in lower case; null when it cannot be parsed.
    /// </summary>
    public static string? NormalizeMediaType(string? contentType)
    {
        if (string.IsNullOrEmpty(contentType) || !MediaTypeHeaderValue.TryParse(contentType, out var parsed))
        {
            return null;
        }
        return parsed.MediaType.Value?.ToLowerInvariant();
    }

    /// <summary>
    /// Whether the exception (or an inner one) is a unique-key violation of SQL Server (2601, 2627) or PostgreSQL (23505).
    /// </summary>
    public static bool IsUniqueViolationSqlException(this Exception ex)
    {
        for (var e = ex; e != null; e = e.InnerException)
        {
            if (e is Microsoft.Data.SqlClient.SqlException sqlEx && (sqlEx.Number == 2601 || sqlEx.Number == 2627))
            {
                return true;
            }
            if (e is Npgsql.PostgresException pgEx && pgEx.SqlState == Npgsql.PostgresErrorCodes.UniqueViolation)
            {
                return true;
            }
        }
        return false;
    }
}
