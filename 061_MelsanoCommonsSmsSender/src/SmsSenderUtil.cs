using System;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.Commons.SmsSender;

public static class SmsSenderUtil
{
    private const string BrazilPrefix = "+55";

    public static AuthenticationHeaderValue CreateBasicAuthenticationHeader(string user, string password)
        => new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}")));

    public static bool IsNumberFromBrazil(string number)
        => number != null && number.StartsWith(BrazilPrefix) && number.Length > BrazilPrefix.Length;

    /// <summary>
    /// "+5511987654321" gives "5511987654321".
    /// </summary>
    public static string GetInternationalNumberWithoutPrefix(string number) => number?.TrimStart('+');

    /// <summary>
    /// "+5511987654321" gives "11987654321"; a number outside Brazil is refused for the given provider.
    /// </summary>
    public static string GetLocalBrazilianNumber(string number, string providerType)
    {
        if (number == null || !number.StartsWith(BrazilPrefix))
            throw new NotSupportedException($"The {providerType} provider only supports sending messages to Brazilian phone numbers ({BrazilPrefix})");
        return number.Substring(BrazilPrefix.Length);
    }

    public static string FormatToken(SmsTokenMessage message) => message.Token.ToString();

    /// <summary>
    /// The token placeholder of a template, "{" and one 9 per digit and "}" (e.g. "{999999}"), and its digit
    /// count; a template without one gives an empty placeholder and 0 digits.
    /// </summary>
    public static (string Placeholder, int Digits) ExtractTemplateDetails(string template)
    {
        var match = Regex.Match(template ?? string.Empty, @"\{9+\}");
        return match.Success ? (match.Value, match.Length - 2) : (string.Empty, 0);
    }

    /// <summary>
    /// Replaces the first count digits of s, the i-th by replacement(i); e.g. ("999}", i => i &lt; 1 ? "0" : "{9", 2)
    /// gives "0{99}".
    /// </summary>
    public static string ReplaceDigitsWithSequence(string s, Func<int, string> replacement, int count)
    {
        var result = new StringBuilder();
        var replaced = 0;
        foreach (var c in s)
        {
            if (replaced < count && char.IsDigit(c))
                result.Append(replacement(replaced++));
            else
                result.Append(c);
        }
        return result.ToString();
    }
}
