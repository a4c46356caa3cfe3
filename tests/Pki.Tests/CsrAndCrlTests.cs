/*
 * Decodes a CSR made by .NET and a CRL made with BouncyCastle, and checks the decoded fields
 * against what was put in. The CSR's signature is checked before and after one of its bytes is
 * changed. The CRL is built with or without a next update, to show which of the two the decoder
 * accepts.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.Pki;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Pki.Tests;

/// <summary>
/// 039's CSR and CRL decoding, which need no licence.
/// </summary>
public class CsrAndCrlTests
{
    [Fact]
    public void CsrIsDecodedAndItsSignatureChecked()
    {
        using var rsa = RSA.Create(2048);
        // The DER form of a SHA-256 with RSA request, signed with its own key.
        var der = new CertificateRequest("CN=Maria da Silva, O=Pki Tests, C=BR", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSigningRequest();

        var csr = Csr.Decode(der);

        Assert.Equal("Maria da Silva", csr.Subject.CommonName);
        Assert.Equal("BR", csr.Subject.Country);
        Assert.Equal(SignatureAlgorithm.SHA256WithRSA, csr.SignatureAlgorithm);
        Assert.True(csr.Verify());

        // A CSR whose signature was made by another key does not verify.
        der[^5] ^= 0xFF;
        // The fifth byte from the end lies inside the signature bits, so the request still decodes
        // but Verify returns false.
        Assert.False(Csr.Decode(der).Verify());
    }

    [Fact]
    public void CsrThatIsNotACsrIsRefused()
    {
        // Three bytes that are not a certification request must raise InvalidCsrException rather
        // than a general error.
        Assert.Throws<InvalidCsrException>(() => Csr.Decode(new byte[] { 0x04, 0x01, 0x00 }));
    }

    /// <summary>
    /// Builds a signed CRL with one revoked serial, CRL number 42 and a critical issuing
    /// distribution point. The next update is set only when asked.
    /// </summary>
    private static byte[] makeCrl(bool withNextUpdate)
    {
        var keys = GeneratorUtilities.GetKeyPairGenerator("RSA");
        keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 2048));
        var pair = keys.GenerateKeyPair();
        var gen = new X509V2CrlGenerator();
        gen.SetIssuerDN(new X509Name("CN=Pki Tests CA"));
        gen.SetThisUpdate(DateTime.UtcNow.AddHours(-1));
        if (withNextUpdate)
        {
            gen.SetNextUpdate(DateTime.UtcNow.AddDays(7));
        }
        gen.AddCrlEntry(Org.BouncyCastle.Math.BigInteger.ValueOf(1234), DateTime.UtcNow.AddHours(-2), CrlReason.KeyCompromise);
        gen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.CrlNumber, false, new CrlNumber(Org.BouncyCastle.Math.BigInteger.ValueOf(42)));
        // The two flags after the null point are onlyContainsUserCerts true and
        // onlyContainsCACerts false, the values asserted below.
        gen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.IssuingDistributionPoint, true, new IssuingDistributionPoint(null, true, false, null, false, false));
        // Signed with a freshly made key that has no certificate, so only the CRL's content and
        // signature algorithm are checked.
        return gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", pair.Private)).GetEncoded();
    }

    [Fact]
    public void CrlIsDecodedWithItsExtensions()
    {
        var crl = Crl.Decode(makeCrl(true));

        Assert.Equal("Pki Tests CA", crl.IssuerName.CommonName);
        // CrlNumber is nullable. The 42 set by the generator must be present.
        Assert.Equal(42, (int)crl.CrlNumber!.Value);
        Assert.True(crl.OnlyContainsUserCerts);
        Assert.False(crl.OnlyContainsCACerts);
        Assert.True(crl.NextUpdate > crl.ThisUpdate);
        Assert.Equal(SignatureAlgorithm.SHA256WithRSA, crl.SignatureAlgorithm);
    }

    [Fact]
    public void CrlWithoutNextUpdateIsRefused()
    {
        // Without nextUpdate the decoder throws; the exact exception type is not fixed here.
        Assert.ThrowsAny<Exception>(() => Crl.Decode(makeCrl(false)));
    }
}
