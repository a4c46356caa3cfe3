using Melsano.Signer.Site.Classes.Notifications;

namespace Melsano.Signer.Site.Jobs;

/// <summary>
/// What a notification send gave (NotifyJob): whether it reached the provider and the provider
/// attempts made, which are recorded with the notification.
/// </summary>
public record SendResult(bool Success, IReadOnlyList<ProviderAttemptData> Attempts);
