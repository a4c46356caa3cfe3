using Melsano.Signer.Api.Notifications.Providers;

namespace Melsano.Signer.Site.Classes.Notifications;

/// <summary>
/// One try of one provider to send a notification: on success the provider's message id (or
/// token), on failure the error and its kind (written from its callers: the senders record these,
/// the attempt repository stores them).
/// </summary>
public record ProviderAttemptData(
    string ProviderName,
    NotificationChannel Channel,
    bool IsSuccess,
    string? MessageId,
    string? ErrorMessage,
    DateTimeOffset AttemptDate,
    NotificationFailureKind? FailureKind = null);

/// <summary>
/// A notification provider of a channel, as the provider settings and success rates are keyed.
/// </summary>
public record NotificationProviderKey(NotificationChannel Channel, string ProviderName);
