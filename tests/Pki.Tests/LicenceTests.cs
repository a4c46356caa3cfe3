using Melsano.Pki;
using Melsano.Pki.Cades;

namespace Pki.Tests;

/// <summary>
/// The PKI SDK's licence stays in force: no licence is installed here, so every licensed job stops
/// at the check, and a licence not signed by the vendor's key is refused.
/// </summary>
public class LicenceTests
{
    [Fact]
    public void CertificateDecodeStopsAtLicenceCheck()
    {
        var (_, der) = TestCertificates.SelfSigned();
        var ex = Assert.Throws<LicenseException>(() => PKCertificate.Decode(der));
        Assert.Contains("Melsano.xml", ex.Message);
    }

    [Fact]
    public void CadesSignatureOpenStopsAtLicenceCheck()
    {
        Assert.Throws<LicenseException>(() => CadesSignature.Open(new byte[] { 0x30, 0x00 }));
    }

    [Fact]
    public void LoadLicenseRefusesContentThatIsNoLicence()
    {
        Assert.ThrowsAny<Exception>(() => PkiConfig.LoadLicense(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
        Assert.ThrowsAny<Exception>(() => PkiConfig.LoadRestrictedLicense("Melsano TELRETO", new byte[] { 9, 9, 9 }, true));
    }
}

/// <summary>
/// The signing and issuing jobs check the licence before anything else.
/// </summary>
public class SignerLicenceTests
{
    public static TheoryData<string> Jobs => new() { "CAdES signer", "XML signer", "CRL generator", "CSR generator", "certificate issuer", "OCSP response generator", "attribute certificate generator" };

    [Theory]
    [MemberData(nameof(Jobs))]
    public void JobStopsAtLicenceCheck(string job)
    {
        Action start = job switch
        {
            "CAdES signer" => () => new Melsano.Pki.Cades.CadesSigner(),
            "XML signer" => () => new Melsano.Pki.Xml.FullXmlSigner(),
            "CRL generator" => () => new CrlGenerator(),
            "certificate issuer" => () => new Melsano.Pki.Issuer.PKCertificateGenerator(),
            "OCSP response generator" => () => new OcspResponseGenerator(),
            "attribute certificate generator" => () => new AttributeCertificateGenerator(),
            _ => () => new CsrGenerator().GenerateCsr(),
        };
        Assert.Throws<LicenseException>(start);
    }
}
