/*
 * Tests of key creation, key use and CA creation through KeysController, CAsController and
 * EventsController, on the base class's host started up to the PKI SDK licence. Keys whose
 * creation needs the PKI SDK (RSA, EC and PIN-protected ones) end in LicenseException. AES keys
 * and signing with a seeded RSA key work without the licence. Each test opens one scope and builds
 * its controllers in it, so the controller, the key store and the database context all share that
 * scope.
 */
using System.Security.Cryptography;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CAs;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Site.Controllers;
using Melsano.Pki;
using Melsano.Amplia.Site.Classes;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// Keys (api/keys) in the Database key store and CAs (api/cas, api/root-cas) made on them, up to
/// where the PKI SDK licence stops them.
/// </summary>
public sealed class CAsAndKeysTests : AmpliaHostTests
{
    /// <summary>
    /// Adds a second key store, Kms, of the GoogleKMS type, which
    /// CloudKmsStoreOffersOnlyTheRsaSizesItCanCreate names in its request.
    /// </summary>
    protected override string[] Settings => ["--KeyStores:Kms:Type=GoogleKMS"];

    [Fact]
    // A root CA (api/root-cas) is issued on its key's CSR, which the site makes here: it stops at the same place.
    public async Task RsaKeyCreationStopsAtTheLicenceWhenTheKeySignsItsCsrAndIsNotRecorded()
    {
        using var scope = host.Services.CreateScope();
        var keys = controller<KeysController>(scope);

        // RSA, EC on the named curve and PIN-protected keys each stop at the licence.
        await Assert.ThrowsAsync<LicenseException>(() => keys.Post(new CreateKeyRequest { Name = "ca-key", Size = 2048 }));
        await Assert.ThrowsAsync<LicenseException>(() => keys.Post(new CreateKeyRequest { Name = "ec-key", KeyType = KeyTypes.EC, Curve = "1.2.840.10045.3.1.7" }));
        await Assert.ThrowsAsync<LicenseException>(() => keys.CreateProtected(new CreateProtectedKeyRequest { Name = "pin-key", Size = 2048, Pin = "1234" }));

        // After the three refusals the list is empty, so a creation stopped at the licence leaves
        // no key recorded.
        Assert.Empty(await keys.List());
        // A size of 1000 fails as an ApiException, not a LicenseException: the size is refused
        // with its own error code.
        var size = await Assert.ThrowsAsync<ApiException>(() => keys.Post(new CreateKeyRequest { Name = "odd", Size = 1000 }));
        Assert.Equal(ErrorCodes.KeySizeNotSupported, size.ErrorCode);
    }

    [Fact]
    public async Task CloudKmsStoreOffersOnlyTheRsaSizesItCanCreate()
    {
        using var scope = host.Services.CreateScope();
        var keys = controller<KeysController>(scope);

        // The size is checked against what the Kms store can create, and 3072 is refused there.
        var size = await Assert.ThrowsAsync<ApiException>(() => keys.Post(new CreateKeyRequest { Name = "kms-key", Size = 3072, KeyStore = "Kms" }));
        Assert.Equal(ErrorCodes.KeySizeNotSupported, size.ErrorCode);
    }

    [Fact]
    public async Task AesKeyEncryptsAndDecrypts()
    {
        using var scope = host.Services.CreateScope();
        var keys = controller<KeysController>(scope);
        var key = await keys.Post(new CreateKeyRequest { Name = "aes", KeyType = KeyTypes.AES });
        // An all-zero 16-byte IV, one AES block, is used for both calls so that decryption can
        // undo encryption.
        var iv = new byte[16];

        var cipher = await keys.EncryptAes(key.Id, new SymmetricEncryptRequest { Plaintext = "secret"u8.ToArray(), IV = iv });
        var plain = await keys.DecryptAes(key.Id, new SymmetricDecryptRequest { Cipher = cipher.Cipher, IV = iv });

        Assert.Equal("secret"u8.ToArray(), plain.Plaintext);
        Assert.Equal(KeyTypes.AES, key.KeyType);
    }

    [Fact]
    public async Task KeySignsAHashOfTheDigestsLengthAndTheUseIsAnEvent()
    {
        var key = await seedKeyAsync("signer");
        using var scope = host.Services.CreateScope();
        var keys = controller<KeysController>(scope);
        var hash = SHA256.HashData("to be signed"u8);

        var signed = await keys.SignHash(key.Id, new SignHashRequest { Hash = hash, DigestAlgorithm = DigestAlgorithms.SHA256 });
        // A SHA-256 hash is 32 bytes; its first 20 bytes do not match that digest, so the request
        // fails validation.
        var wrongLength = await Assert.ThrowsAsync<ApiException>(() => keys.SignHash(key.Id, new SignHashRequest { Hash = hash[..20], DigestAlgorithm = DigestAlgorithms.SHA256 }));

        // The signature is checked with the public key from the same Database store root that
        // seedKeyAsync created the key in.
        using var csp = await scope.ServiceProvider.GetRequiredService<Melsano.Amplia.Site.KeyStores.IKeyStoreProvider>().GetKeyStore("Database").ConnectRootAsync();
        Assert.True((await csp.GetPublicKeyAsync(key.GetKeyStoreParameters()))!.VerifyHash(DigestAlgorithm.SHA256, hash, signed.Signature));
        Assert.Equal(ErrorCodes.ValidationError, wrongLength.ErrorCode);
        // Signing a hash is recorded as a KeyUsedForSignature event of the key.
        var events = await controller<EventsController>(scope).GetKeyEvents(key.Id);
        Assert.Contains(events, e => e.Type == EventTypes.KeyUsedForSignature);
    }

    [Fact]
    public async Task CAsOnAKeyStopAtTheLicenceWhenTheCertificateIsMadeOrRead()
    {
        var key = await seedKeyAsync("ca-key");
        using var scope = host.Services.CreateScope();
        var cas = controller<CAsController>(scope);

        // The site reads every given certificate through the PKI SDK, which stops it (given as a bad certificate).
        var external = await Assert.ThrowsAsync<ApiException>(() => cas.Post(new CreateCARequest { KeyId = key.Id, Name = "External", CertificateContent = new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 } }));
        // The ApiException wraps the PKI SDK's LicenseException as its inner exception.
        Assert.IsType<LicenseException>(external.InnerException);
        // With no certificate content the key offers no CA certificate, and creation fails with
        // KeyWithoutCACertificates.
        var noCertificate = await Assert.ThrowsAsync<ApiException>(() => cas.Post(new CreateCARequest { KeyId = key.Id, Name = "Bare" }));

        Assert.Equal(ErrorCodes.KeyWithoutCACertificates, noCertificate.ErrorCode);
        // Neither failed creation recorded a CA, so the name stays free and the list is empty.
        Assert.True(await cas.CheckNameAvailability("External"));
        Assert.Empty(await cas.List());
    }
}
