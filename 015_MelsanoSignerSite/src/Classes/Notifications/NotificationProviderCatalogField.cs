using Melsano.Signer.Api.Notifications.Providers;

namespace Melsano.Signer.Site.Classes.Notifications;

public sealed record NotificationProviderCatalogField(
    string Key,
    NotificationProviderFieldKind Kind,
    bool Required = false,
    string DefaultValue = null,
    IReadOnlyList<string> Options = null)
{
    /// <summary>
    /// Secrecy comes only from Kind; there is no separate flag.
    /// </summary>
    public bool IsSecret => Kind == NotificationProviderFieldKind.Secret;
}
