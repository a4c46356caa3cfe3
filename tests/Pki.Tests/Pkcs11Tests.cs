/*
 * Runs the PKCS#11 token store against a SoftHSM2 software token. A Lazy makeToken points the
 * module at a private configuration with its own token directory in a temporary folder and
 * initializes two labelled tokens once per process with softhsm2-util. Every test reads
 * token.Value first, which runs that setup and fails early if it failed, then loads a
 * Pkcs11TokenStore from the module path with the fixed user PIN and picks a token by label. Most
 * tests share the pki-tests token; the key-counting test alone uses pki-tests-keys, so keys made
 * elsewhere cannot change its counts.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Melsano.Pki;
using Melsano.Pki.Pkcs11;
using Melsano.Pki.Stores;

namespace Pki.Tests;

/// <summary>
/// 029 on a SoftHSM2 token (Debian package softhsm2), made once in a temporary folder.
/// </summary>
public class Pkcs11Tests
{
    private const string Library = "/usr/lib/softhsm/libsofthsm2.so";
    private const string Pin = "1234";
    /// <summary>
    /// Lazy's default mode is thread-safe, so the setup runs at most once even when tests run in
    /// parallel.
    /// </summary>
    private static readonly Lazy<bool> token = new Lazy<bool>(makeToken);

    /// <summary>
    /// Like the hosts (044, 093), maps Pkcs11Interop's "libdl" to the Linux library, then makes
    /// the token. The PKCS#11 module stays loaded for the process, so there is one token.
    /// </summary>
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private static bool makeToken()
    {
        Assert.True(File.Exists(Library), "SoftHSM2 is not installed (apt-get install softhsm2)");
        // SetDllImportResolver can be set only once per assembly, so it belongs in the one-time
        // setup, before any PKCS#11 call loads a native library.
        NativeLibrary.SetDllImportResolver(Pkcs11Util.InternalLibAssembly,
            (name, assembly, path) => NativeLibrary.Load(Pkcs11Util.MapLibrary(name), assembly, path));
        var folder = Directory.CreateTempSubdirectory("softhsm").FullName;
        var tokens = Directory.CreateDirectory(Path.Combine(folder, "tokens")).FullName;
        var conf = Path.Combine(folder, "softhsm2.conf");
        // The token directory is inside the temporary folder, so the tests never touch the
        // system's tokens; objects are file-backed and only errors are logged.
        File.WriteAllText(conf, $"directories.tokendir = {tokens}\nobjectstore.backend = file\nlog.level = ERROR\n");
        // The module reads SOFTHSM2_CONF from the native environment, which
        // Environment.SetEnvironmentVariable does not change on Linux.
        Environment.SetEnvironmentVariable("SOFTHSM2_CONF", conf);
        // setenv returns 0 on success; overwrite 1 replaces a value that is already set.
        Assert.Equal(0, setenv("SOFTHSM2_CONF", conf, 1));
        // A second token, for the test that counts the keys it makes.
        foreach (var label in new[] { "pki-tests", "pki-tests-keys" })
        {
            // --free initializes the token in the first free slot; the user PIN matches Pin, which
            // the store logs in with.
            var init = Process.Start(new ProcessStartInfo("softhsm2-util", $"--init-token --free --label {label} --so-pin 5678 --pin {Pin}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            })!;
            init.WaitForExit();
            // A nonzero exit code fails the setup, and with it every test that reads token.Value.
            Assert.Equal(0, init.ExitCode);
        }
        return true;
    }

    private static Pkcs11Token openToken(Pkcs11TokenStore store, string label = "pki-tests")
    {
        Assert.True(token.Value);
        // PKCS#11 token labels are padded with spaces to 32 characters, hence the Trim; Single
        // fails if no token or several tokens carry the label.
        return store.GetTokens().Single(t => t.TokenInfo.Label?.Trim() == label);
    }

    [Fact]
    public void LazyStoreOpensTheTokensOnFirstUse()
    {
        Assert.True(token.Value);
        // With lazy set, the tokens are opened only when GetTokens is first called.
        using var store = Pkcs11TokenStore.Load(modulePaths: new[] { Library }, loginProvider: new StaticLoginProvider(Pin), lazy: true);
        Assert.NotNull(openToken(store));
    }

    [Fact]
    public void TokenAesKeyEncryptsAndDecrypts()
    {
        Assert.True(token.Value);
        using var store = Pkcs11TokenStore.Load(Library, new StaticLoginProvider(Pin), true);
        var pkcs11Token = openToken(store);
        var key = pkcs11Token.GenerateAesKey(256, "aes");
        // The plaintext is exactly one 16-byte AES block, the same length as the IV.
        var iv = new byte[16];
        var plaintext = System.Text.Encoding.UTF8.GetBytes("sixteen bytes!!!");

        var ciphertext = pkcs11Token.EncryptAes(key, iv, plaintext);

        Assert.NotEqual(plaintext, ciphertext);
        Assert.Equal(plaintext, pkcs11Token.DecryptAes(key, iv, ciphertext));
        // Only this test makes secret keys on the shared token, so exactly one is expected.
        Assert.Single(pkcs11Token.GetSecretKeys());
    }

    [Fact]
    public void SecretKeysReadAgainIncludeAKeyMadeSince()
    {
        Assert.True(token.Value);
        using var store = Pkcs11TokenStore.Load(Library, new StaticLoginProvider(Pin), true);
        var pkcs11Token = openToken(store, "pki-tests-keys");
        pkcs11Token.GenerateAesKey(256, "generated");
        // The first read lists only the generated key; the later read must also show the imported
        // one, so it cannot reuse this list.
        Assert.Single(pkcs11Token.GetSecretKeys());

        pkcs11Token.ImportAesKey(new byte[32], "imported");

        // The labels are sorted before comparing, so the order the token returns them in does not
        // matter.
        Assert.Equal(new[] { "generated", "imported" }, pkcs11Token.GetSecretKeys().Select(k => k.Label).OrderBy(l => l));
    }

    [Fact]
    public void RsaKeyIsGeneratedInTheTokenAndItsCsrStopsAtTheLicenceCheck()
    {
        Assert.True(token.Value);
        using var store = Pkcs11TokenStore.Load(Library, new StaticLoginProvider(Pin), true);
        var pkcs11Token = openToken(store);

        // The key pair is created in the token before the licence check refuses the request, so
        // its private key remains.
        Assert.Throws<LicenseException>(() => pkcs11Token.GenerateRsaKeyPair(2048, "rsa"));

        Assert.Single(pkcs11Token.GetPrivateKeys());
    }
}
