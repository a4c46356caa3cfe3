/*
 * Defines the log event IDs for the MailKit sender. Each is numbered from one shared base and
 * named with a common prefix.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.EmailSender.MailKit;

public static class MailKitEmailSenderEventIds
{
    private const int LibEventIdOffset = 100;

    /// <summary>
    /// The ID is 49000 plus the offset of 100 plus the local number, so ClientConnected gets 49101
    /// and the name MailKitEmailSenderClientConnected.
    /// </summary>
    private static EventId createEventId(int localNumber, string suffix)
        => new(49000 + LibEventIdOffset + localNumber, "MailKitEmailSender" + suffix);

    public static readonly EventId ClientConnected = createEventId(1, nameof(ClientConnected));
    public static readonly EventId ClientAuthenticated = createEventId(2, nameof(ClientAuthenticated));
    public static readonly EventId ClientDisconnected = createEventId(3, nameof(ClientDisconnected));
    public static readonly EventId ClientDisconnectError = createEventId(4, nameof(ClientDisconnectError));
    public static readonly EventId ConnectionPoolingEnabled = createEventId(5, nameof(ConnectionPoolingEnabled));
}
