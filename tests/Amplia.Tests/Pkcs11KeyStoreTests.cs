using System.Diagnostics;
using System.Security.Cryptography;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Amplia.Tests;

/// <summary>
/// 044's PKCS#11 key store on a SoftHSM2 token that the test makes in a folder of its own.
/// </summary>
public class Pkcs11KeyStoreTests
{
    private const string Module = "/usr/lib/softhsm/libsofthsm2.so";

    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [Fact]
    public async Task CreatesAnRsaKeyOnTheTokenAndSignsAHash()
    {
        var dir = Directory.CreateTempSubdirectory("amplia-softhsm").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "tokens"));
        var conf = Path.Combine(dir, "softhsm2.conf");
        File.WriteAllText(conf, $"directories.tokendir = {dir}/tokens\nobjectstore.backend = file\n");
        // SoftHSM reads its configuration from the native environment, which Environment.SetEnvironmentVariable does not change.
        setenv("SOFTHSM2_CONF", conf, 1);
        var init = Process.Start(new ProcessStartInfo("softhsm2-util", "--init-token --free --label amplia --so-pin 1234 --pin 5678") {
            Environment = { ["SOFTHSM2_CONF"] = conf }, RedirectStandardOutput = true,
        })!;
        await init.WaitForExitAsync();
        Assert.Equal(0, init.ExitCode);

        // As the site's start (AppInit) does: the PKCS#11 assembly finds its native libraries through the site's mapping.
        new LibraryLoader(NullLogger<LibraryLoader>.Instance).Configure();
        var store = new Pkcs11KeyStore(new Pkcs11Synchronizer(NullLogger<Pkcs11Synchronizer>.Instance, Options.Create(new AmpliaConfig())));
        store.Initialize(new Pkcs11KeyStoreConfig("hsm") { Module = Module, Pin = "5678", TokenLabel = "amplia" });
        var csp = await store.ConnectRootAsync();

        var keyParams = await csp.CreateRSAKeyAsync("signing-key", 2048);
        var publicKey = await csp.GetPublicKeyAsync(keyParams);
        var hash = SHA256.HashData("to be signed"u8);
        var signature = await csp.SignHashAsync(keyParams, hash, HashAlgorithmName.SHA256);

        Assert.Equal(2048, (await csp.GetKeyInfoAsync(keyParams)).Size);
        Assert.True(publicKey!.VerifyHash(DigestAlgorithm.SHA256, hash, signature));
    }
}
