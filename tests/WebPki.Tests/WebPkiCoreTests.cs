using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Melsano.Pki;
using Melsano.Pki.Pkcs11;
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

    [Fact]
    public void NamesEndingInAnUnderscoreDoNotBecomeDeviceNames()
    {
        Assert.Equal("_CON", Melsano.WebPkiCore.PathUtil.SanitizeFilename("CON_"));
        Assert.Equal(Path.Combine("docs", "_nul"), Melsano.WebPkiCore.PathUtil.SanitizeFolderPath("docs/nul_"));
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [Fact]
    public void TokensOfTheAddOnsPkcs11ModuleAreListed()
    {
        // A SoftHSM2 token (Debian softhsm2) in a folder of the test's own; the module reads
        // SOFTHSM2_CONF from the native environment. Pkcs11Interop's libraries are mapped as the
        // host's start (Util.SetupPkcs11LibResolver) maps them.
        const string module = "/usr/lib/softhsm/libsofthsm2.so";
        Assert.True(File.Exists(module), "SoftHSM2 is not installed (apt-get install softhsm2)");
        NativeLibrary.SetDllImportResolver(Pkcs11Util.InternalLibAssembly,
            (name, assembly, path) => NativeLibrary.Load(Pkcs11Util.MapLibrary(name), assembly, path));
        var conf = Path.Combine(home, "softhsm2.conf");
        File.WriteAllText(conf, $"directories.tokendir = {Directory.CreateDirectory(Path.Combine(home, "tokens")).FullName}\nobjectstore.backend = file\nlog.level = ERROR\n");
        Environment.SetEnvironmentVariable("SOFTHSM2_CONF", conf);
        Assert.Equal(0, setenv("SOFTHSM2_CONF", conf, 1));
        var init = Process.Start(new ProcessStartInfo("softhsm2-util", "--init-token --free --label webpki-tests --so-pin 5678 --pin 1234") { RedirectStandardOutput = true })!;
        init.WaitForExit();
        Assert.Equal(0, init.ExitCode);

        var tokens = KeyStore.Instance.LoadTokens(new List<string> { module });

        Assert.Contains(tokens, t => t.TokenInfo.Label.Trim() == "webpki-tests");
    }
}
