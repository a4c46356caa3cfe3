using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Configuration;

namespace Melsano.Signer.Site.Services.NotificationProviders
{
    // Facade over the configuration layers below the database layer: every configuration
    // provider of the root except the database one.
    public class NotificationProviderBaseConfiguration
    {
        /// <summary>
        /// The root must contain the database layer's provider type for the exclusion below to
        /// matter.
        /// </summary>
        private readonly IConfigurationRoot root;

        // keys whose presence indicates that the Default provider of a channel is configured
        private static readonly Dictionary<NotificationChannel, string[]> keysIndicatingDefaultProvider = new()
        {
            [NotificationChannel.Email] = ["Type", "ServerHost", "SenderAddress"],
            [NotificationChannel.Sms] = ["Type"],
        };

        public NotificationProviderBaseConfiguration(IConfigurationRoot root)
        {
            this.root = root;
        }

        // every layer except the database layer
        private IEnumerable<IConfigurationProvider> providers
            => root.Providers.Where(p => p is not NotificationProviderDatabaseConfigurationProvider);

        /// <summary>
        /// Returns null when no file layer defines the key, even if the database layer does.
        /// </summary>
        public string? Get(string key)
        {
            string? value = null;

            // last layer that defines the key wins, as IConfiguration.Item does
            foreach (var provider in providers)
                if (provider.TryGet(key, out var v))
                    value = v;

            return value;
        }

        /// <summary>
        /// Child keys are merged across all file layers and deduplicated ignoring case, because the
        /// configuration keys are case-insensitive.
        /// </summary>
        public List<string> GetChildKeys(string? parentPath)
        {
            IEnumerable<string> keys = [];

            foreach (var provider in providers)
                keys = provider.GetChildKeys(keys, parentPath);

            return keys.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public string? GetProviderValue(NotificationChannel channel, string providerName, string key)
            => Get($"{NotificationProviderCatalog.GetProviderPrefix(channel, providerName)}:{key}");

        public string? GetConfiguredType(NotificationChannel channel, string providerName)
            => GetProviderValue(channel, providerName, "Type");

        // whether the channel has a provider called 'providerName' in the base configuration:
        // Default is recognized by any of its indicating keys, other providers by having child keys
        public bool HasProvider(NotificationChannel channel, string providerName)
        {
            // Default is configured if any indicating key is non-empty. For example, an e-mail
            // Default with only SenderAddress set counts.
            if (providerName == "Default")
                return keysIndicatingDefaultProvider[channel]
                    .Any(k => !string.IsNullOrEmpty(GetProviderValue(channel, providerName, k)));

            // Named providers need at least one child key under their prefix. A provider section
            // with no keys counts as absent.
            return GetChildKeys(NotificationProviderCatalog.GetProviderPrefix(channel, providerName)).Count > 0;
        }

        // whether the section 'name' is a child of the channel's own section
        public bool HasSectionChild(NotificationChannel channel, string name)
            => GetChildKeys(NotificationProviderCatalog.GetSection(channel))
                .Contains(name, StringComparer.OrdinalIgnoreCase);
    }
}
