/*
 * Checks two PKCS#12 helpers on a fresh self-signed RSA certificate exported with a password. One
 * helper changes the password; the other, the permissive fix, must leave both the certificate and
 * its key loadable. The test also checks how the permissive helper tells the attribute error apart
 * from other errors.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.CrossPki;
using Melsano.InternalBC;

namespace Pki.Tests;

/// <summary>
/// 069's PKCS#12 helpers (the parts that do not need Android).
/// </summary>
public class CrossPkiTests
{
    /// <summary>
    /// Builds a PKCS#12 holding a new 2048-bit key and a self-signed certificate valid from a day
    /// ago to a year ahead.
    /// </summary>
    private static byte[] newPkcs12(string password)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Cross Pki Test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return cert.Export(X509ContentType.Pkcs12, password);
    }

    [Fact]
    public void PasswordOfAPkcs12IsChanged()
    {
        var changed = Pkcs12Util.ChangePassword(newPkcs12("old"), "old", "new");

        using var cert = X509CertificateLoader.LoadPkcs12(changed, "new");
        Assert.True(cert.HasPrivateKey);
        // The old password no longer opens the result.
        Assert.ThrowsAny<CryptographicException>(() => X509CertificateLoader.LoadPkcs12(changed, "old"));
    }

    [Fact]
    public void PermissiveFixKeepsKeyAndCertificate()
    {
        var fixedPkcs12 = Pkcs12PermissiveUtil.Fix(newPkcs12("pw"), "pw");

        using var cert = X509CertificateLoader.LoadPkcs12(fixedPkcs12, "pw");
        Assert.Equal("CN=Cross Pki Test", cert.Subject);
        Assert.True(cert.HasPrivateKey);
        // The attribute message is found even when it sits in the inner exception. An IOException
        // with another message is not counted.
        Assert.True(Pkcs12PermissiveUtil.CheckAttributeException(new Exception("load failed", new IOException("attempt to add existing attribute with different value"))));
        Assert.False(Pkcs12PermissiveUtil.CheckAttributeException(new IOException("mac invalid")));
    }
}
