/*
 * Shared placeholder texts, an event id base, and the HttpClient name prefix that provider
 * factories prepend.
 */
namespace Melsano.Commons.SmsSender;
public static class SmsSenderConstants
{
    public const string Redacted = "[REDACTED]";
    public const string NullField = "(null)";
    public const int EventIdOffset = 48000;
    public const string HttpClientNamePrefix = "Melsano.Commons.SmsSender:";

}
