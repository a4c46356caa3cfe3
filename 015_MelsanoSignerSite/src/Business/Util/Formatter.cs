/*
 * Formats Brazilian CPF and CNPJ numbers, RUC numbers and other IDs for display, and can mask
 * digits with asterisks. Each ID method first checks the input's shape with a regular expression.
 * Cpf and Cnpj return the input unchanged when it doesn't match, while Ruc passes it to
 * GenericFormatter. FormatTime converts an instant to a named time zone and formats it with the
 * current thread's culture.
 */
using TimeZoneConverter;

using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
namespace Melsano.Signer.Site.Business.Util;

public partial class Formatter
{
    public const string DefaultDateFormat = "g";
    public const string FileFullDateTimeFormat = "yyyy-MM-dd-HHmm";

    public static readonly string BrasiliaTimeZoneId = "E. South America Standard Time";
    public static readonly string EcuadorTimeZoneId = "SA Pacific Standard Time";
    public static readonly string ParaguayTimeZoneId = "Paraguay Standard Time";



    /// <summary>
    /// Twelve uppercase letters or digits, then two digits; Cnpj uppercases first, so lowercase
    /// letters also match.
    /// </summary>
    [GeneratedRegex(@"^[A-Z0-9]{12}\d{2}$")]
    private static partial Regex cnpjRegex();

    public static string Cpf(string? unformattedCpf, bool hideDigits = false)
    {

        // Only exactly eleven digits are formatted: "12345678901" becomes "123.456.789-01", or
        // "***.456.789-**" when hidden; anything else, null included, is returned as is.
        if (Regex.IsMatch(unformattedCpf ?? "", @"^\d{11}$"))
        {
            if (hideDigits)
            {
                return $"***.{unformattedCpf.Substring(3, 3)}.{unformattedCpf.Substring(6, 3)}-**";
            }
            else
            {
                return $"{unformattedCpf.Substring(0, 3)}.{unformattedCpf.Substring(3, 3)}.{unformattedCpf.Substring(6, 3)}-{unformattedCpf.Substring(9)}";
            }
        }
        return unformattedCpf;
    }
    public static string Cnpj(string? unformattedCnpj)
    {
        var cnpj = (unformattedCnpj ?? "").ToUpper();

        // For example, "12ABC34501DE35" becomes "12.ABC.345/01DE-35"; on mismatch the original,
        // not the uppercased, string is returned.
        if (cnpjRegex().IsMatch(cnpj))
            return $"{cnpj.Substring(0, 2)}.{cnpj.Substring(2, 3)}.{cnpj.Substring(5, 3)}/{cnpj.Substring(8, 4)}-{cnpj.Substring(12)}";

        return unformattedCnpj;
    }
    public static string Ruc(string? unformattedRuc, bool hideDigits = false)
    {

        // Four to nine digits get a hyphen before the last one: "1234567" becomes "123456-7", or
        // when hidden, the first digit, Length-3 asterisks, a hyphen and the last digit,
        // "1****-7".
        if (Regex.IsMatch(unformattedRuc ?? "", @"^\d{4,9}$"))
        {
            if (hideDigits)
            {
                return $"{unformattedRuc.Substring(0, 1)}{new string('*', unformattedRuc.Length - 3)}-{unformattedRuc.Substring(unformattedRuc.Length - 1)}";
            }
            else
            {
                return $"{unformattedRuc.Substring(0, unformattedRuc.Length - 1)}-{unformattedRuc.Substring(unformattedRuc.Length - 1)}";
            }
        }
        return GenericFormatter(unformattedRuc, hideDigits);
    }

    /// <summary>
    /// Recebe o id sem formatação via parâmetro e se o desejado é ocultar os dígitos,
    /// transformando todos exceto os 3 últimos em asteriscos e retornando o valor formatado.
    /// </summary>
    /// <param name="unformatedId">ID para ser formatado</param>
    /// <param name="hideDigits">Gerar com asteriscos em todos exceto os 3 últimos dígitos</param>
    /// <returns>Formatado</returns>
    public static string? GenericFormatter(string? unformatedId, bool hideDigits = false)
    {
        if (String.IsNullOrEmpty(unformatedId))
        {
            return unformatedId;
        }

        // Values of three characters or fewer are never masked; "ABCDEF" hidden becomes "***DEF".
        if (hideDigits && unformatedId.Length > 3)
        {
            return new string('*', unformatedId.Length - 3)
                + unformatedId.Substring(unformatedId.Length - 3);
        }
        else
        {
            return unformatedId;
        }
    }

    public static string FormatTime(DateTimeOffset date, string timeZoneId, string? format = null, bool displayTimeZoneOffset = false)
    {
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // TZConvert resolves both Windows and IANA zone ids.
        var timeZone = TZConvert.GetTimeZoneInfo(timeZoneId);

        // A null format falls back to "g", the culture's short date plus short time pattern.
        format ??= DefaultDateFormat;

        // Keeps the same instant but shifts it to the zone's offset at that moment, which "zzz"
        // then prints, such as "-03:00".
        var localDate = TimeZoneInfo.ConvertTime(date, timeZone);
        var dateFormatted = localDate.ToString(format, culture);

        if (displayTimeZoneOffset)
            return $"{dateFormatted} {localDate.ToString("zzz")}";

        return dateFormatted;
    }
}
