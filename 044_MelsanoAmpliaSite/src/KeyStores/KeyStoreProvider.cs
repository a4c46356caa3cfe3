using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// Creates, initializes and caches one IKeyStore per name, ignoring case, and disposes them with
/// the provider.
/// </summary>
public class KeyStoreProvider: IKeyStoreProvider, IDisposable
{
    private readonly IServiceProvider serviceProvider;
    private readonly ILogger logger;
    private readonly IKeyStoreConfigurationProvider configurationProvider;
    private readonly IOptions<AmpliaConfig> ampliaConfig;
    private readonly IKeyStoreClusterMonitor keyStoreClusterMonitor;
    private readonly ConcurrentDictionary<string, IKeyStore> keyStores = new (StringComparer.OrdinalIgnoreCase);

    public KeyStoreProvider(
        IServiceProvider serviceProvider,
        IKeyStoreConfigurationProvider configurationProvider,
        IOptions<AmpliaConfig> ampliaConfig,
        IKeyStoreClusterMonitor keyStoreClusterMonitor,
        ILogger<KeyStoreProvider> logger)
    {
        this.serviceProvider = serviceProvider;
        this.configurationProvider = configurationProvider;
        this.ampliaConfig = ampliaConfig;
        this.keyStoreClusterMonitor = keyStoreClusterMonitor;
        this.logger = logger;
    }

    public IKeyStore FindKeyStore(string keyStoreName)
    {
        // An empty keyStoreName can be sent to the operation, meaning to use the default service key store.
        // If the default key store was not configured, then an exception is thrown here.
        if (String.IsNullOrEmpty(keyStoreName))
        {
            // The default name skips the existence check, so a bad default surfaces as the generic
            // loading error.
            keyStoreName = ampliaConfig.Value.DefaultKeyStore;
            if (String.IsNullOrEmpty(keyStoreName))
            {
                throw new Exception("No default key store is configured");
            }
        }
        else
        {
            // Before loading the specified key store, check whether it exists.
            // This is needed to return the exception code InvalidKeyStore while avoiding loading all key stores unnecessarily.
            if (!configurationProvider.GetKeyStoreNames().Contains(keyStoreName))
            {
                throw new ApiException(ErrorCodes.InvalidKeyStore, "Invalid key store: " + keyStoreName);
            }
        }

        // Retrieves the key store
        try
        {
            return GetKeyStore(keyStoreName);
        }
        catch (Exception ex)
        {
            // We covert this to a regular exception instead of an API exception because we can't discover the cause of
            //  the initialization failure, and in case the code InvalidKeyStore is returned, the wrong key store will
            //  be blamed for the it (the local manager).
            throw new Exception("Error loading key store " + keyStoreName, ex);
        }
    }

    public IKeyStore GetKeyStore(string name)
    {
        // GetOrAdd may run createKeyStore more than once for one name, and only the stored
        // instance is returned. A failed creation is not cached.
        return keyStores.GetOrAdd(name, createKeyStore);
    }

    private IKeyStore createKeyStore(string name)
    {
        var keyStoreConfig = configurationProvider.GetKeyStoreConfiguration(name);

        var keyStore = serviceProvider.GetKeyStore(keyStoreConfig.Type);
        if (keyStoreConfig.IsCluster)
        {
            // Initialize the key store interface using the next ready node
            var nodeConfig = keyStoreClusterMonitor.GetNextNodeConfig(name);
            keyStore.Initialize(nodeConfig);
        }
        else
        {
            keyStore.Initialize(keyStoreConfig);
        }
        return keyStore;
    }

    public void Dispose()
    {
        logger.LogTrace("Disposing KeyStoreProvider");

        foreach (var store in keyStores)
        {
            if (store.Value is IDisposable disposableStore)
            {
                disposableStore.Dispose();
            }
        }
        // After clearing, a later GetKeyStore creates and initializes a new instance.
        keyStores.Clear();
    }
}
