/*
 * Describes one provider type on a channel, with its fields and configured type aliases.
 * SecretFields and NonSecretFields re-filter Fields by IsSecret on each enumeration, so every
 * field lands in exactly one.
 */
using Melsano.Signer.Api.Notifications.Providers;

namespace Melsano.Signer.Site.Classes.Notifications;

public sealed record NotificationProviderCatalogType(
    NotificationChannel Channel,
    string Type,
    IReadOnlyList<NotificationProviderCatalogField> Fields,
    IReadOnlyCollection<string> ConfiguredTypeAliases)
{
    public IEnumerable<NotificationProviderCatalogField> SecretFields => Fields.Where(f => f.IsSecret);
    public IEnumerable<NotificationProviderCatalogField> NonSecretFields => Fields.Where(f => !f.IsSecret);

    /// <summary>
    /// Ignores case, so "apikey" finds "ApiKey"; returns null when no key matches.
    /// </summary>
    public NotificationProviderCatalogField FindField(string key) =>
        Fields.FirstOrDefault(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));
}
