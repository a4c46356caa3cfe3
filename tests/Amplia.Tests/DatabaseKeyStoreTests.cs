/*
 * Builds the database key store directly with ActivatorUtilities on a freshly started host. It
 * checks that the store refuses to create keys when no encryption key is configured. With one
 * configured, it checks that RSA keys in the root and EC keys in a PIN-protected partition produce
 * signatures that verify against their own public keys.
 */
using System.Security.Cryptography;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Pki;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// Keys kept in the site's database (the Database key store), in the root and in a PIN-protected partition.
/// </summary>
public class DatabaseKeyStoreTests
{
    /// <summary>
    /// Initialize has to run before any connection. The config names the store "db".
    /// </summary>
    private static DatabaseKeyStore store(IServiceProvider services)
    {
        var store = ActivatorUtilities.CreateInstance<DatabaseKeyStore>(services);
        store.Initialize(new DatabaseKeyStoreConfig("db"));
        return store;
    }

    [Fact]
    public async Task KeysAreRefusedWhileTheDataProtectionKeysAreStoredUnencrypted()
    {
        var (host, _, _) = await AmpliaSite.StartAsync();
        using var _h = host;
        using var scope = host.Services.CreateScope();
        var root = await store(scope.ServiceProvider).ConnectRootAsync();
        // Without the --General:EncryptionKey setting, key creation is refused with
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => root.CreateRSAKeyAsync("key", 2048));
    }

    [Fact]
    public async Task CreatesKeysInTheDatabaseAndSignsWithThemBehindThePartitionPin()
    {
        // With an encryption key supplied as a setting, the store allows key creation.
        var (host, _, _) = await AmpliaSite.StartAsync("--General:EncryptionKey=000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f");
        using var _h = host;
        using var scope = host.Services.CreateScope();
        var store = DatabaseKeyStoreTests.store(scope.ServiceProvider);
        var hash = SHA256.HashData("to be signed"u8);

        var root = await store.ConnectRootAsync();
        var rsa = await root.CreateRSAKeyAsync("root-key", 2048);
        var signature = await root.SignHashAsync(rsa, hash, HashAlgorithmName.SHA256);
        // The signature is verified with the public key the store itself returns, through the
        // SDK's VerifyHash.
        Assert.True((await root.GetPublicKeyAsync(rsa))!.VerifyHash(DigestAlgorithm.SHA256, hash, signature));

        var partition = await store.CreatePartitionAsync("1234");
        // Connecting to the partition needs the PIN it was created with.
        var csp = await store.ConnectPartitionPinAsync(partition, "1234");
        var ec = await csp.CreateECKeyAsync("pin-key", "1.2.840.10045.3.1.7");
        signature = await csp.SignHashAsync(ec, hash, HashAlgorithmName.SHA256);
        Assert.True((await csp.GetPublicKeyAsync(ec))!.VerifyHash(DigestAlgorithm.SHA256, hash, signature));

        // A different PIN fails at connect time. Any exception type is accepted here.
        await Assert.ThrowsAnyAsync<Exception>(() => store.ConnectPartitionPinAsync(partition, "4321"));
    }
}
