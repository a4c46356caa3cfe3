/*
 * Per-provider, per-channel attempt counts, with successes and authentication failures tallied
 * separately.
 */
using Melsano.Signer.Api.Notifications.Providers;

namespace Melsano.Signer.Site.Classes.Notifications;

public record NotificationProviderAttemptStats(
    NotificationChannel Channel,
    string ProviderName,
    int Total,
    int Successes,
    int AuthenticationFailures);
