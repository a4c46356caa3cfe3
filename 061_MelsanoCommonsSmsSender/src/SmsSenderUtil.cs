using System;
using System.Net.Http.Headers;
using System.Text;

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
}
