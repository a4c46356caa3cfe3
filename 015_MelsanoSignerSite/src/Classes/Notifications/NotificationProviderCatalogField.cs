/*
 * Describes one provider configuration field: key, input kind, required flag, optional default and
 * optional choice list, all fixed at construction. IsSecret is true only for the Secret kind.
 */
using Melsano.Signer.Api.Notifications.Providers;

namespace Melsano.Signer.Site.Classes.Notifications;

public sealed class NotificationProviderCatalogField(
    string key,
    NotificationProviderFieldKind kind = NotificationProviderFieldKind.Text,
    bool required = false,
    string defaultValue = null,
    IReadOnlyList<string> options = null)
{
    public string Key { get; } = key;
    public NotificationProviderFieldKind Kind { get; } = kind;
    public bool Required { get; } = required;
    public string DefaultValue { get; } = defaultValue;
    public IReadOnlyList<string> Options { get; } = options;

    public bool IsSecret => Kind == NotificationProviderFieldKind.Secret;
}
