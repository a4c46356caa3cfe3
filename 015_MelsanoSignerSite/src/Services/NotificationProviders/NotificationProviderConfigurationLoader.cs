using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Services.NotificationProviders
{
    /// <summary>
    /// Builds the database configuration layer from stored provider entries and tracks the secrets
    /// to redact. All reloads are serialized through reloadLock.
    /// </summary>
    public class NotificationProviderConfigurationLoader
    {
        // the purpose string is part of the protected blobs: changing it makes the stored
        // secrets unreadable
        private static readonly string protectorPurpose = typeof(NotificationProviderConfigurationLoader).FullName!;

        private static readonly NotificationChannel[] channels = Enum.GetValues<NotificationChannel>();

        private readonly IConfiguration configuration;
        private readonly IServiceProvider serviceProvider;
        private readonly IServiceScopeFactory scopeFactory;
        private readonly IDataProtectionProvider dataProtectionProvider;
        private readonly IOptions<NotificationProvidersConfig> config;
        private readonly ILogger<NotificationProviderConfigurationLoader> logger;

        /// <summary>
        /// A single permit keeps forced reloads and polling reloads from applying snapshots
        /// concurrently.
        /// </summary>
        private readonly SemaphoreSlim reloadLock = new(1, 1);
        private NotificationProviderVersionStamp? loadedStamp;
        private HashSet<Guid> entriesWithConfigurationError = [];
        private IReadOnlyList<string> knownSecretValues = [];

        public NotificationProviderConfigurationLoader(
            IConfiguration configuration,
            IServiceProvider serviceProvider,
            IServiceScopeFactory scopeFactory,
            IDataProtectionProvider dataProtectionProvider,
            IOptions<NotificationProvidersConfig> config,
            ILogger<NotificationProviderConfigurationLoader> logger)
        {
            this.configuration = configuration;
            this.serviceProvider = serviceProvider;
            this.scopeFactory = scopeFactory;
            this.dataProtectionProvider = dataProtectionProvider;
            this.config = config;
            this.logger = logger;
        }

        private IConfigurationRoot? configurationRoot => this.configuration as IConfigurationRoot;

        private NotificationProviderDatabaseConfigurationProvider? databaseProvider
            => this.configurationRoot?.Providers.OfType<NotificationProviderDatabaseConfigurationProvider>().FirstOrDefault();

        private IDataProtector protector => this.dataProtectionProvider.CreateProtector(protectorPurpose);

        /// <summary>
        /// This needs the injected IConfiguration to be an IConfigurationRoot. A new facade is
        /// built on every access.
        /// </summary>
        public NotificationProviderBaseConfiguration BaseConfiguration => new(this.configurationRoot!);

        // secret vocabulary of the last applied snapshot (stored secrets and configured ones),
        // used to sanitize send failures before they reach the UI or the attempt history
        public IReadOnlyList<string> KnownSecretValues => this.knownSecretValues;

        // the entry's type is not in the catalog or its secrets could not be unprotected
        public bool HasConfigurationError(Guid entryId) => this.entriesWithConfigurationError.Contains(entryId);

        // facade over the error sanitizer using the loader's current secret vocabulary
        public string SanitizeErrorMessage(string message) => NotificationErrorSanitizer.Sanitize(message, this.knownSecretValues);

        public string? ProtectSecrets(IReadOnlyDictionary<string, string>? secrets)
        {
            // Returns null when there are no secrets, so no blob is stored rather than a protected
            // empty object.
            if (secrets == null || secrets.Count == 0)
                return null;

            return this.protector.Protect(JsonConvert.SerializeObject(secrets));
        }

        public Dictionary<string, string> UnprotectSecrets(string? protectedSecrets)
        {
            // A null or empty blob yields an empty case-insensitive dictionary and is not reported
            // as an error.
            if (string.IsNullOrEmpty(protectedSecrets))
                return new(StringComparer.OrdinalIgnoreCase);

            // Unprotect throws CryptographicException when the key or purpose no longer matches.
            var json = this.protector.Unprotect(protectedSecrets);
            var secrets = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            return new(secrets!, StringComparer.OrdinalIgnoreCase);
        }

        public static Dictionary<string, string> DeserializeSettings(string? settingsJson)
        {
            if (string.IsNullOrEmpty(settingsJson))
                return new(StringComparer.OrdinalIgnoreCase);

            var settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(settingsJson);

            return new(settings!, StringComparer.OrdinalIgnoreCase);
        }

        public static string? SerializeSettings(IReadOnlyDictionary<string, string>? settings)
        {
            if (settings == null || settings.Count == 0)
                return null;

            return JsonConvert.SerializeObject(settings);
        }

        // Forces a reload of the database configuration layer. Awaits the serialization lock,
        // so it is used after a change to apply it right away
        public async Task ReloadAsync(CancellationToken ct = default)
        {
            // A cancellation while waiting for the lock throws before anything is reloaded.
            await this.reloadLock.WaitAsync(ct);

            try
            {
                await this.reloadAsync(force: true, ct);
            }
            finally
            {
                this.reloadLock.Release();
            }
        }

        // Tolerant variant of ReloadAsync for the CRUD endpoints: once the change is already
        // committed, a reload failure must not turn a successful save into an error response.
        // The data is stale only until the polling service picks it up.
        public async Task ReloadAfterSaveAsync(CancellationToken ct = default)
        {
            try
            {
                // OperationCanceledException is not caught, so a cancelled request still reports
                // cancellation.
                await this.ReloadAsync(ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                this.logger.LogError(ex, "Failed to reload the notification provider configuration after a change; the polling service retries it");
            }
        }

        // Reloads only when the content changed since the last snapshot
        public async Task<bool> ReloadIfChangedAsync(CancellationToken ct = default)
        {
            await this.reloadLock.WaitAsync(ct);

            try
            {
                return await this.reloadAsync(force: false, ct);
            }
            finally
            {
                this.reloadLock.Release();
            }
        }

        private async Task<bool> reloadAsync(bool force, CancellationToken ct)
        {
            var provider = this.databaseProvider;

            // Without the layer nothing can be applied, and callers see "not reloaded".
            if (provider == null)
            {
                this.logger.LogWarning("The notification provider configuration layer is not registered; database overrides are ignored");
                return false;
            }

            if (!this.config.Value.EnableUiConfiguration)
            {
                // With UI configuration off, the layer is emptied once. After that, an empty layer
                // with no loaded snapshot returns false.
                if (!provider.HasData && this.loadedStamp == null)
                    return false;

                // The stamp stays null here, so the stored entries are not considered loaded.
                this.apply(provider, [], [], []);
                return true;
            }

            // The repository comes from a fresh scope that is disposed when the reload ends.
            using var scope = this.scopeFactory.CreateScope();
            var repository = scope.ServiceProvider.GetRequiredService<NotificationProviderEntryRepository>();
            var stamp = await repository.GetVersionStampAsync(ct);

            // An unchanged stamp skips reading the entries, unless the reload is forced.
            if (!force && stamp == this.loadedStamp)
                return false;

            var entries = await repository.GetConfigurationOverridesAsync(ct);
            // When two entries flatten to the same key, the entry read later overwrites the
            // earlier value.
            var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var errors = new HashSet<Guid>();
            var storedSecrets = new List<string>();
            // Built from the file layers only, so the database values being replaced do not affect
            // the result.
            var baseConfiguration = this.BaseConfiguration;

            foreach (var entry in entries)
            {
                var catalogType = NotificationProviderCatalog.Find(entry.Channel, entry.ProviderType);

                if (catalogType == null)
                {
                    // a type missing from the catalog is a registry inconsistency: the override is ignored
                    this.logger.LogError(
                        "Notification provider {ProviderName} of channel {Channel} has type {ProviderType}, which is not in the catalog; its override is ignored",
                        entry.ProviderName, entry.Channel, entry.ProviderType);

                    errors.Add(entry.Id);
                    continue;
                }

                // A failed unprotect still emits the entry's settings without secrets. Those
                // settings fall back to the file values, and the entry is flagged.
                var secrets = this.tryUnprotectSecrets(entry, errors);
                storedSecrets.AddRange(secrets.Values);

                // created from the UI the stored Type is the truth; otherwise the value the
                // configuration files declare decides whether the override is valid at all
                var emittedType = GetEmittedType(entry, catalogType, baseConfiguration);

                foreach (var (key, value) in NotificationProviderCatalog.Flatten(
                             entry.Channel, entry.ProviderName, emittedType, DeserializeSettings(entry.SettingsJson), secrets))
                    data[key] = value;
            }

            // Data, error flags, secrets and stamp are replaced together in one apply.
            this.apply(provider, data, errors, storedSecrets, stamp);
            this.logger.LogInformation("Loaded {Count} notification provider overrides from the database", entries.Count);

            return true;
        }

        // Rows created from the UI trust the type they carry. Other rows keep their validity
        // tied to the type the configuration files declare for the provider.
        public static string GetEmittedType(
            NotificationProviderEntry entry,
            NotificationProviderCatalogType catalogType,
            NotificationProviderBaseConfiguration baseConfiguration)
        {
            if (entry.IsCreatedFromUi)
                return catalogType.Type;

            var configuredType = baseConfiguration.GetConfiguredType(entry.Channel, entry.ProviderName);
            // When the files declare no type, this lookup can differ from the stored catalog type,
            // and the stored type is emitted.
            var configuredCatalogType = NotificationProviderCatalog.FindByConfiguredType(entry.Channel, entry.ProviderName, configuredType);

            // the configured type maps to a different catalog type: it is not trusted and the
            // stored one is emitted
            if (configuredCatalogType != catalogType)
                return catalogType.Type;

            // This is reached only when the files and the stored entry map to the same catalog
            // type.
            return NotificationProviderCatalog.GetEffectiveConfiguredType(entry.Channel, entry.ProviderName, configuredType);
        }

        private Dictionary<string, string> tryUnprotectSecrets(NotificationProviderEntry entry, HashSet<Guid> errors)
        {
            try
            {
                return this.UnprotectSecrets(entry.ProtectedSecrets);
            }
            catch (Exception ex) when (ex is CryptographicException or JsonException)
            {
                // a key rotated or a blob damaged: the stored secrets cannot be used and the
                // entry is flagged with a configuration error
                this.logger.LogError(ex,
                    "Could not unprotect the secrets of notification provider {ProviderName} of channel {Channel}; the appsettings values are used instead",
                    entry.ProviderName, entry.Channel);

                errors.Add(entry.Id);

                return [];
            }
        }

        private void apply(NotificationProviderDatabaseConfigurationProvider provider, Dictionary<string, string> data, HashSet<Guid> errors, List<string> storedSecrets, NotificationProviderVersionStamp? stamp = null)
        {
            // The data is set before the options caches are cleared, so rebuilt options read the
            // new snapshot.
            provider.SetData(data);

            foreach (var clear in NotificationProviderCatalog.OptionsCacheClearers)
                clear(this.serviceProvider);

            // The fields are replaced with new instances rather than mutated, so readers see
            // either the old set or the new one.
            this.entriesWithConfigurationError = errors;
            // Stored and configured secrets are merged, with empty values dropped and duplicates
            // removed.
            this.knownSecretValues = storedSecrets
                .Concat(this.collectConfiguredSecrets())
                .Where(s => !string.IsNullOrEmpty(s))
                .Distinct()
                .ToList();
            this.loadedStamp = stamp;
        }

        // every string currently configured for a catalog secret key, directly under a channel
        // section or under any of its children; keeps the credentials redacted from error
        // messages even when their override row was removed or its blob is unreadable
        private IEnumerable<string?> collectConfiguredSecrets()
        {
            var baseConfiguration = this.BaseConfiguration;

            foreach (var channel in channels)
            {
                var section = NotificationProviderCatalog.GetSection(channel);
                var secretKeys = NotificationProviderCatalog.GetSecretFieldKeys(channel).ToList();

                // For example, section S with children A and B gives prefixes S, S:A and S:B, each
                // paired with every secret key.
                var prefixes = baseConfiguration.GetChildKeys(section)
                    .Select(child => $"{section}:{child}")
                    .Prepend(section);

                foreach (var prefix in prefixes)
                    foreach (var key in secretKeys)
                        yield return baseConfiguration.Get($"{prefix}:{key}");
            }
        }
    }
}
