/*
 * Maps a key store type to its implementation class and resolves that class from the
 * dependency-injection container, so the lifetime of the returned store is whatever the container
 * registered.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.KeyStores.Dinamo;
using Melsano.Amplia.Site.KeyStores.Kryptus;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.Versioning;

namespace Melsano.Amplia.Site.KeyStores;

public static class KeyStoreServiceProviderExtensions
{
    public static IKeyStore GetKeyStore(this IServiceProvider serviceProvider, KeyStoreTypes type)
    {
        Type implType = type switch
        {
            KeyStoreTypes.AzureKeyVault => typeof(AzureKeyVaultStore),
            #pragma warning disable CA1416
            KeyStoreTypes.Capi => OperatingSystem.IsWindows()
                ? typeof(CapiKeyStore)
                : throw new NotSupportedException($"Key store type '{KeyStoreTypes.Capi}' is only supported on Windows"),
            KeyStoreTypes.Cng => OperatingSystem.IsWindows()
                ? typeof(CngKeyStore)
                : throw new NotSupportedException($"Key store type '{KeyStoreTypes.Cng}' is only supported on Windows"),
            #pragma warning restore CA1416
            KeyStoreTypes.Pkcs11 => typeof(Pkcs11KeyStore),
            KeyStoreTypes.Native => typeof(NativeKeyStore),
            KeyStoreTypes.Database => typeof(DatabaseKeyStore),
            KeyStoreTypes.Dinamo => typeof(DinamoKeyStore),
            KeyStoreTypes.GoogleKMS => typeof(GoogleKmsKeyStore),
            KeyStoreTypes.AmazonKMS => typeof(AmazonKmsKeyStore),
            KeyStoreTypes.Kryptus => typeof(KryptusKeyStore),
            _ => throw new NotSupportedException($"Unsupported key store type: {type}"),
        };
        // GetRequiredService throws when the type isn't registered, and the as cast yields null
        // for a registered object that doesn't implement IKeyStore.
        return serviceProvider.GetRequiredService(implType) as IKeyStore;
    }
}
