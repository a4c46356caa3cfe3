/*
 * Uses keys and certificates held in an HSM module, reached through connectors made from an
 * address and operator credentials. The constructor creates the shared module again for each test.
 * A test then adds a key and certificate, signs through a connector and checks the signature with
 * the same key in .NET. Other cases show that a connector connects again after a failed first
 * connect, that a wrong password is refused, and that listing the HSM's certificates stops at the
 * licence check.
 */
using System.Security.Cryptography;
using Dinamo.Hsm;
using Melsano.Pki;
using Melsano.Pki.Dinamo;
using Melsano.Pki.NLogConnector;

namespace Pki.Tests;

/// <summary>
/// 037: keys held in a Dinamo HSM (the stand-in of stubs/Dinamo).
/// </summary>
public class DinamoTests
{
    /// <summary>
    /// Address of the module shared by the tests; the late-connect test uses its own unique address
    /// instead.
    /// </summary>
    private const string Address = "dinamo-test-module";

    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one.
    /// </summary>
    public DinamoTests()
    {
        // The SDK's logger, set as a program sets it before any PKI use (037 logs HSM errors through it).
        NLogLogger.Configure();
        DinamoClient.CreateModule(Address, "operator", "secret");
    }

    [Fact]
    public void HsmKeySignsHashes()
    {
        using var rsa = RSA.Create(2048);
        var (_, der) = TestCertificates.SelfSigned();
        DinamoClient.AddKeyAndCertificate(Address, "signing-key", rsa, "signing-cert", der);

        using var connector = DinamoClientConnectorFactory.Create(Address, "operator", "secret");
        // The CSP signs SHA-256 hashes with the key named signing-key inside the module.
        var csp = new DinamoPrivateKey(connector, "signing-key").GetSignatureCsp(DigestAlgorithm.SHA256);
        var hash = SHA256.HashData(new byte[] { 1, 2, 3 });
        var signature = csp.SignHash(hash);

        // The module signed with the RSA key it was given, so the .NET key verifies the PKCS#1
        // v1.5 signature.
        Assert.True(rsa.VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    [Fact]
    public void CertificatesOfTheHsmAreDecodedUnderTheLicence()
    {
        var (key, der) = TestCertificates.SelfSigned();
        DinamoClient.AddKeyAndCertificate(Address, "k", key, "c", der);
        using var connector = DinamoClientConnectorFactory.Create(Address, "operator", "secret");
        // Loading the store and listing its certificates with keys throws LicenseException.
        Assert.Throws<LicenseException>(() => DinamoCertificateStore.Load(connector).GetCertificatesWithKey());
    }

    [Fact]
    public void ConnectorConnectsAgainAfterAFailedFirstConnect()
    {
        // The module is not reachable yet at the first use, so that connect fails; the next use connects.
        var address = "dinamo-late-module-" + Guid.NewGuid();
        // The connector is made before any module exists at this address, and making it does not
        // fail.
        using var connector = DinamoClientConnectorFactory.Create(address, "operator", "secret");
        var csp = new DinamoPrivateKey(connector, "signing-key").GetSignatureCsp(DigestAlgorithm.SHA256);
        var hash = SHA256.HashData(new byte[] { 1, 2, 3 });
        // The first signing throws DinamoException because no module exists yet at the address.
        Assert.Throws<DinamoException>(() => csp.SignHash(hash));

        using var rsa = RSA.Create(2048);
        var (_, der) = TestCertificates.SelfSigned();
        DinamoClient.CreateModule(address, "operator", "secret");
        DinamoClient.AddKeyAndCertificate(address, "signing-key", rsa, "signing-cert", der);
        // The same CSP and connector now connect and sign, with no new connector made.
        var signature = csp.SignHash(hash);

        Assert.True(rsa.VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    [Fact]
    public void WrongPasswordIsRefusedByTheHsm()
    {
        using var connector = DinamoClientConnectorFactory.Create(Address, "operator", "wrong");
        var csp = new DinamoPrivateKey(connector, "signing-key").GetSignatureCsp(DigestAlgorithm.SHA256);
        // Signing with the wrong password throws DinamoException. The 32 zero bytes only give the
        // hash its SHA-256 length.
        Assert.Throws<DinamoException>(() => csp.SignHash(new byte[32]));
    }
}
