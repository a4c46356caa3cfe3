/*
 * Zenvia status codes with explicit int values 0 to 10, running from Ok through delivery and block
 * outcomes to Error.
 */
namespace Melsano.Commons.SmsSender.Zenvia;

/// <summary>
/// https://zenvia.github.io/zenvia-openapi-spec/?#statusCode
/// </summary>
public enum ZenviaStatusCodes : int
{
    Ok = 0,
    Scheduled = 1,
    Sent = 2,
    Delivered = 3,
    NotReceived = 4,
    BlockedNoCoverage = 5,
    BlockedBlacklisted = 6,
    BlockedInvalidNumber = 7,
    BlockedContentNotAllowedOrMessageExpired = 8,
    Blocked = 9,
    Error = 10
}
