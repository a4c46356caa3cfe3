/*
 * Defines the logging event ids of the SMS sender, numbered from SmsSenderConstants.EventIdOffset;
 * the only one here is one above that offset.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.SmsSender;

internal static class SmsSenderEventIds
{
    public static readonly EventId ErrorResponseDecodeFailed = new EventId(SmsSenderConstants.EventIdOffset + 1, nameof(ErrorResponseDecodeFailed));
}
