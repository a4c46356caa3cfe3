/*
 * Drives KeysController and KeyService in a scope against the Database key store. Rejected inputs
 * are checked by their ApiException error codes. Operations that reach the PKI SDK's licensed code
 * are expected to throw LicenseException, which shows that the validation before that point
 * passed. The last assertions then check which keys and which records are left behind.
 */
using System.Security.Cryptography;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Site.Controllers;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Pki;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// Key import (api/keys/pkcs8, api/keys/aes), CAdES on a key, decryption with a key of the
/// Database key store, up to where the PKI SDK licence stops them, and a deleted key's purge approval.
/// </summary>
public sealed class KeyOperationsTests : AmpliaHostTests
{
    [Fact]
    // An imported RSA key is tested by signing its CSR, as a created one: it stops at the same place.
    public async Task Pkcs8ImportStopsAtTheLicenceAndAesImportKeepsTheKey()
    {
        using var scope = host.Services.CreateScope();
        var keys = controller<KeysController>(scope);
        using var rsa = RSA.Create(2048);

        // A valid PEM key gets past parsing and is stopped by the licence when it signs its CSR.
        await Assert.ThrowsAsync<LicenseException>(() => keys.ImportPkcs8Key(new ImportPkcs8KeyRequest { Name = "rsa", Pkcs8 = rsa.ExportPkcs8PrivateKeyPem() }));
        // Input that is not base64 fails earlier, with ImportedKeyIsNotPem.
        var notPem = await Assert.ThrowsAsync<ApiException>(() => keys.ImportPkcs8Key(new ImportPkcs8KeyRequest { Name = "bad", Pkcs8 = "not base64 !" }));
        // Valid base64 of three bytes decodes but is not a key, so it fails with
        // ImportedKeyInvalidFormat.
        var notKey = await Assert.ThrowsAsync<ApiException>(() => keys.ImportPkcs8Key(new ImportPkcs8KeyRequest { Name = "bad", Pkcs8 = Convert.ToBase64String([1, 2, 3]) }));
        // 32 bytes gives a 256-bit AES key.
        var aesKey = RandomNumberGenerator.GetBytes(32);
        var aes = await keys.ImportAesKey(new ImportAesKeyRequest { Name = "aes", Key = aesKey });
        // Seven bytes is not a valid AES key length, so the import fails with KEY_SIZE_INVALID.
        var size = await Assert.ThrowsAsync<ApiException>(() => keys.ImportAesKey(new ImportAesKeyRequest { Name = "aes2", Key = new byte[7] }));

        var iv = new byte[16];
        var cipher = await keys.EncryptAes(aes.Id, new SymmetricEncryptRequest { Plaintext = "secret"u8.ToArray(), IV = iv });
        // Builds the expected cipher with .NET's AES using the same key and IV. EncryptCbc
        // defaults to PKCS7 padding, so the site's output must match CBC with that padding byte
        // for byte.
        using var expected = Aes.Create();
        expected.Key = aesKey;
        Assert.Equal(expected.EncryptCbc("secret"u8, iv), cipher.Cipher);
        Assert.Equal(ErrorCodes.ImportedKeyIsNotPem, notPem.ErrorCode);
        Assert.Equal(ErrorCodes.ImportedKeyInvalidFormat, notKey.ErrorCode);
        Assert.Equal(ErrorCodes.KEY_SIZE_INVALID, size.ErrorCode);
        // Only "aes" is listed. None of the failed imports left a key behind, including the RSA
        // import stopped by the licence.
        Assert.Equal(["aes"], (await keys.List()).Select(k => k.Name));
    }

    [Fact]
    // The import stops at the licence when the key signs its CSR, after the key was put into its partition.
    public async Task Pkcs8ImportWithAPinPutsTheKeyInAPinProtectedPartition()
    {
        using var scope = host.Services.CreateScope();
        // The controller it returns is not used. It is created in the scope before KeyService is
        // resolved and called directly.
        controller<KeysController>(scope);
        using var rsa = RSA.Create(2048);

        await Assert.ThrowsAsync<LicenseException>(() => scope.ServiceProvider.GetRequiredService<KeyService>().ImportPkcs8KeyAsync(new ImportPkcs8KeyRequest { Name = "rsa", Pkcs8 = rsa.ExportPkcs8PrivateKeyPem() }, pin: "1234"));

        // The partition is read from the scope's change tracker because the licence stopped the
        // import before anything was saved. Exactly one partition entity is tracked.
        var partition = Assert.Single(scope.ServiceProvider.GetRequiredService<AppDbContext>().ChangeTracker.Entries<KeyStorePartition>()).Entity;
        // Not the root partition: the PIN gives the key a partition of its own.
        Assert.False(partition.IsRoot);
    }

    [Fact]
    public async Task RsaKeyDecryptsOneOrABatchOfCiphersMadeWithItsPublicKey()
    {
        var key = await seedKeyAsync("decrypter");
        using var scope = host.Services.CreateScope();
        var keys = controller<KeysController>(scope);
        using var csp = await scope.ServiceProvider.GetRequiredService<IKeyStoreProvider>().GetKeyStore("Database").ConnectRootAsync();
        // Builds a .NET RSA key from the public key that the Database store's root connection
        // returns, so the test can encrypt outside the site.
        using var publicKey = RSA.Create(((RSAPublicKey)(await csp.GetPublicKeyAsync(key.GetKeyStoreParameters()))!).RSAParameters);
        // OAEP with SHA-1 matches the RsaOaepSha1 algorithm named in the model.
        CipherAlgorithmAndValueModel encrypt(string text) => new() { Algorithm = EncryptionAlgorithms.RsaOaepSha1, Value = publicKey.Encrypt(System.Text.Encoding.UTF8.GetBytes(text), RSAEncryptionPadding.OaepSHA1) };

        var one = await keys.Decrypt(key.Id, new DecryptRequest { Cipher = encrypt("one") });
        var batch = await keys.DecryptBatch(key.Id, new DecryptBatchRequest { Ciphers = [encrypt("two"), encrypt("three")] });
        // Encrypted under an unrelated fresh key, so the stored key cannot decrypt it.
        var otherKeys = new CipherAlgorithmAndValueModel { Algorithm = EncryptionAlgorithms.RsaOaepSha1, Value = RSA.Create(2048).Encrypt("x"u8.ToArray(), RSAEncryptionPadding.OaepSHA1) };
        var otherKey = await Assert.ThrowsAsync<ApiException>(() => keys.Decrypt(key.Id, new DecryptRequest { Cipher = otherKeys }));

        Assert.Equal("one"u8.ToArray(), one.Plaintext);
        // The batch returns plaintexts in the same order as the ciphers.
        Assert.Equal(["two", "three"], batch.Plaintexts.Select(p => System.Text.Encoding.UTF8.GetString(p)));
        // A failed decryption is reported as KEY_INVALID_PARAMETERS.
        Assert.Equal(ErrorCodes.KEY_INVALID_PARAMETERS, otherKey.ErrorCode);
    }

    [Fact]
    public async Task DeletedKeysPurgeIsApprovedByTheAdministrator()
    {
        var key = await seedKeyAsync("old");
        using var scope = host.Services.CreateScope();
        var keys = controller<KeysController>(scope);

        await keys.Delete(key.Id);
        // Purge is confirmed only after Delete has run.
        await keys.ConfirmPurge(new ConfirmKeyPurgeRequest { Ids = [key.Id] });

        // Read from a separate database context, so the value comes from what was saved. The
        // approver is the acting user, ana.
        Assert.Equal(ana.Id, (await dbAsync(db => db.Set<Melsano.Amplia.Site.Entities.SigningKey>().FindAsync(key.Id).AsTask()))!.PurgeApproverId);
    }

    [Fact]
    // (The custom CSR, api/keys/{id}/custom-csr, first reads the stored CSR, which the PKI SDK parses only with its hidden strings.)
    public async Task CadesOfAKeyStopsAtTheLicence()
    {
        var key = await seedKeyAsync("signer");
        using var scope = host.Services.CreateScope();
        var keys = controller<KeysController>(scope);

        // With both data and a certificate, signing reaches the licence.
        await Assert.ThrowsAsync<LicenseException>(() => keys.SignCades(key.Id, new SignCadesRequest { Data = "data"u8.ToArray(), Certificate = [0x30, 0x00] }));
        // Empty data is refused with KEY_VALUE_EMPTY before any licensed code runs.
        var empty = await Assert.ThrowsAsync<ApiException>(() => keys.SignCades(key.Id, new SignCadesRequest { Data = [] }));

        Assert.Equal(ErrorCodes.KEY_VALUE_EMPTY, empty.ErrorCode);
    }
}
