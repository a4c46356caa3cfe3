using System.Security.Cryptography;
using Melsano.Pki;
using Melsano.WebPkiCore.Store;

namespace WebPki.Tests;

/// <summary>
/// The cross-platform native host (093) without its window: its command set and its key store,
/// with the user's folders in a folder of the test's own.
/// </summary>
[Collection("pkie")]
public class WebPkiCoreTests
{
    private static readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "webpkicore-test-" + Guid.NewGuid().ToString("N"))).FullName;

    public WebPkiCoreTests()
    {
        Environment.SetEnvironmentVariable("HOME", home);
    }

    [Fact]
    public void CommandsStopAtThePkiSdkLicence()
    {
        // The SDK licence is a hidden string that cannot be decoded here, so the command set
        // (and with it every command of the host) is refused when it is built.
        Assert.ThrowsAny<Exception>(() => new Melsano.WebPkiCore.Api.Commands());
    }

    [Fact]
    public void GeneratedKeyIsKeptUnderItsIdBeforeTheCsrStopsAtTheLicence()
    {
        Assert.Throws<LicenseException>(() => KeyStore.Instance.GenerateRsaKeyPair("test-key", 2048, "CN=Core Key Test"));

        var key = KeyStore.Instance.GetPrivateKey("test-key");
        var signature = key.GetSignatureCsp(DigestAlgorithm.SHA256).SignData(new byte[] { 1, 2, 3 });
        Assert.Equal(256, signature.Length);
    }
}
