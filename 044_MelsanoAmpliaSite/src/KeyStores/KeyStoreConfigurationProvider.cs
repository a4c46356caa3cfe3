/*
 * Resolves key store configurations by name from the KeyStores configuration section, plus the
 * legacy NativeUser, NativeMachine and Database stores that Amplia flags switch on. Each name is
 * resolved once and its typed config cached in a case-insensitive concurrent dictionary, so later
 * calls return the same object. bindConfigSection parses the Type item into KeyStoreTypes, picks
 * the matching config class and binds the section's values onto it. Cluster key stores expand into
 * one config per node subsection, cached separately.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.KeyStores.Dinamo;
using Melsano.Amplia.Site.KeyStores.Kryptus;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Amplia.Site.KeyStores;

public class KeyStoreConfigurationProvider : IKeyStoreConfigurationProvider
{
    public const string NativeUserStoreName = "NativeUser";
    public const string NativeMachineStoreName = "NativeMachine";
    public const string DatabaseStoreName = "Database";

    private readonly IConfiguration configuration;
    private readonly IOptions<AmpliaConfig> ampliaConfig;
    /// <summary>
    /// Case-insensitive keys, so "database" and "Database" share one cached config.
    /// </summary>
    private readonly ConcurrentDictionary<string, KeyStoreConfig> configs = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Per cluster name, the bound config of each node, built once.
    /// </summary>
    private readonly ConcurrentDictionary<string, List<KeyStoreConfig>> clusterNodeConfigs = new(StringComparer.OrdinalIgnoreCase);

    public KeyStoreConfigurationProvider(IConfiguration configuration, IOptions<AmpliaConfig> ampliaConfig)
    {
        this.configuration = configuration;
        this.ampliaConfig = ampliaConfig;
    }


    /// <summary>
    /// Configured section names come first, then each enabled legacy name; a section named like a
    /// legacy store with its flag on appears twice.
    /// </summary>
    public List<string> GetKeyStoreNames()
    {
        // Loads key store names
        var keyStoreNames = configuration
            .GetSection("KeyStores")
            .GetChildren()
            .Select(s => s.Key)
            .ToList();

        // Add legacy key stores name if they are enabled
        if (ampliaConfig.Value.DatabaseKeyStoreEnabled)
        {
            keyStoreNames.Add(DatabaseStoreName);
        }
        if (ampliaConfig.Value.NativeUserKeyStoreEnabled)
        {
            keyStoreNames.Add(NativeUserStoreName);
        }
        if (ampliaConfig.Value.NativeMachineKeyStoreEnabled)
        {
            keyStoreNames.Add(NativeMachineStoreName);
        }
        return keyStoreNames;
    }

    public KeyStoreConfig GetKeyStoreConfiguration(string name)
    {
        // The first request for a name builds the config; later requests return the cached object.
        return configs.GetOrAdd(name, getConfig);
    }

    private KeyStoreConfig getConfig(string name)
    {
        ArgumentNullException.ThrowIfNull(name);

        // Preload the config
        var configSection = configuration.GetSection("KeyStores").GetSection(name);

        // A configured section takes precedence, so a section named "Database" is bound from
        // configuration rather than treated as the legacy store.
        if (configSection.Exists())
        {
            // The key store is configured at the KeyStores configuration section
            return bindConfigSection(configSection.Key, configSection["Type"], configSection);
        }

        // Handling legacy key stores
        if (name.Equals(NativeUserStoreName, StringComparison.OrdinalIgnoreCase))
        {
            if (!ampliaConfig.Value.NativeUserKeyStoreEnabled)
            {
                throw new InvalidOperationException($"The key store {NativeUserStoreName} is disabled. TIP: Enable it by setting NativeUserKeyStoreEnabled to 'true' on the Amplia configuration section");
            }

            return new NativeKeyStoreConfig(NativeUserStoreName) { UseMachineStore = false };
        }
        if (name.Equals(NativeMachineStoreName, StringComparison.OrdinalIgnoreCase))
        {
            if (!ampliaConfig.Value.NativeMachineKeyStoreEnabled)
            {
                throw new InvalidOperationException($"The key store {NativeMachineStoreName} is disabled. TIP: Enable it by setting NativeMachineKeyStoreEnabled to 'true' on the Amplia configuration section");
            }

            return new NativeKeyStoreConfig(NativeMachineStoreName) { UseMachineStore = true };
        }
        if (name.Equals(DatabaseStoreName, StringComparison.OrdinalIgnoreCase))
        {
            if (!ampliaConfig.Value.DatabaseKeyStoreEnabled)
            {
                throw new InvalidOperationException($"The key store {DatabaseStoreName} is disabled. TIP: Enable it by setting DatabaseKeyStoreEnabled to 'true' on the Amplia configuration section");
            }

            return new DatabaseKeyStoreConfig(DatabaseStoreName);
        }
        // Neither a configured section nor an enabled legacy name matches.
        throw new InvalidOperationException($"Bad key store: '{name}'");
    }

    private KeyStoreConfig bindConfigSection(string name, string typeStr, IConfigurationSection configSection, string clusterNode = null)
    {
        // Type must be present; the name is only used in error messages and as the config's name.
        if (string.IsNullOrEmpty(typeStr))
        {
            throw new FormatException($"Missing item 'Type' on configuration of key store '{name}'");
        }

        // The parse is case-sensitive, so "GoogleKMS" is accepted but "googlekms" is rejected.
        if (!Enum.TryParse<KeyStoreTypes>(typeStr, out var type))
        {
            throw new FormatException($"Bad key store type for key store '{name}': '{typeStr}'");
        }

        // A value that parses but matches none of the listed arms throws NotImplementedException.
        KeyStoreConfig config = type switch
        {
            KeyStoreTypes.AzureKeyVault => new AzureKeyVaultConfig(name),
            KeyStoreTypes.Capi => new CapiKeyStoreConfig(name),
            KeyStoreTypes.Cng => new CngKeyStoreConfig(name),
            KeyStoreTypes.Pkcs11 => new Pkcs11KeyStoreConfig(name),
            KeyStoreTypes.Native => new NativeKeyStoreConfig(name),
            KeyStoreTypes.Database => new DatabaseKeyStoreConfig(name),
            KeyStoreTypes.Dinamo => new DinamoKeyStoreConfig(name),
            KeyStoreTypes.GoogleKMS => new GoogleKmsKeyStoreConfig(name),
            KeyStoreTypes.AmazonKMS => new AmazonKmsKeyStoreConfig(name),
            KeyStoreTypes.Kryptus => new KryptusKeyStoreConfig(name),
            _ => throw new NotImplementedException(),
        };
        // Binding happens after construction, so the section's values fill the typed properties of
        // the instance created with the store's name.
        configSection.Bind(config);
        // Assigned after Bind, so the argument overrides any ClusterNode value from the section;
        // stores that aren't clusters get null.
        config.ClusterNode = clusterNode;

        return config;
    }

    public List<KeyStoreConfig> GetKeyStoreClusterNodeConfigurations(string name)
    {
        // Null is rejected explicitly before the cache lookup.
        return clusterNodeConfigs.GetOrAdd(name ?? throw new ArgumentNullException(nameof(name)), getKeyStoreClusterNodeConfigurations);
    }

    private List<KeyStoreConfig> getKeyStoreClusterNodeConfigurations(string name)
    {
        var clusterSection = configuration.GetSection("KeyStores").GetSection(name);
        // A missing section throws here; no legacy fallback applies to clusters.
        if (!clusterSection.Exists())
        {
            throw new InvalidOperationException($"Configuration section '{"KeyStores"}:{name}' is not defined");
        }

        // A cluster node is defined if there are subitems from it
        var nodeSections = clusterSection.GetChildren()
            .Where(c => c.GetChildren().Any());

        // Each node is named after the cluster and uses the cluster's Type, but only the node
        // subsection's values are bound. Example: MyHsm with Type plus Node1 and Node2 subsections
        // yields two configs named MyHsm, with ClusterNode Node1 and Node2; scalar children such
        // as Type have no children and are skipped.
        return nodeSections
            .Select(ns => bindConfigSection(clusterSection.Key, clusterSection["Type"], ns, ns.Key))
            .ToList();
    }
}
