using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dinamo.Hsm;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// CertificatesController's HSM and CA jobs on the site's Dinamo HSM service (stubs/Dinamo) and its
/// certificate options, as the site starts with them on.
/// </summary>
public class SiteHsmCertificateTests : SignerHostTests
{
    private const string Hsm = "dinamo-signer-certificates";

    protected override string[] Settings =>
    [
        "--Hsm:Enabled=true", "--Hsm:Type=DinamoPocket", "--Hsm:EnableLocalCA=true", $"--Hsm:DinamoPocket:Address={Hsm}",
        "--Hsm:DinamoPocket:MasterUser=master", "--Hsm:DinamoPocket:MasterPassword=master-secret",
        "--TrustServices:Enabled=true", "--Amplia:EndpointUrl=http://127.0.0.1:9/",
    ];

    [Fact]
    public async Task HsmImportAndIssuesStopAtTheLicenceAndRegisterNothing()
    {
        DinamoClient.CreateModule(Hsm, "master", "master-secret");
        using var rsa = RSA.Create(2048);
        var raw = new CertificateRequest("CN=Ana HSM", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).RawData;
        DinamoClient.AddKeyAndCertificate(Hsm, "ana-key", rsa, "ana-cert", raw);
        using var scope = host.Services.CreateScope();
        var certificates = controller<CertificatesController>(scope);

        // The HSM account's certificates are read (a wrong PIN is the HSM's refusal), then decoded by the PKI SDK.
        await Assert.ThrowsAnyAsync<Exception>(() => certificates.ImportHsm(new ImportHsmCertificatesRequest { UserId = "master", Pin = "wrong" }));
        await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => certificates.ImportHsm(new ImportHsmCertificatesRequest { UserId = "master", Pin = "master-secret" }));
        // The local CA signs the new HSM key's request with the site's certificate.
        await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => certificates.IssueLocalCAHsmCertificate(new IssueLocalCAHsmCertificateRequest { Pin = "1234" }));
        // The CA order's issue gets the new key's request to Amplia (unreachable here).
        var refused = await Assert.ThrowsAnyAsync<Exception>(() => certificates.IssueCACertificate(new IssueCACertificateRequest { OrderId = Guid.NewGuid(), Pin = "1234" }));
        Assert.IsNotType<Melsano.Pki.LicenseException>(refused);

        Assert.False(await scope.ServiceProvider.GetRequiredService<AppDbContext>().CertificateUsers.AnyAsync(c => c.UserId == ana.Id));
    }

    [Fact]
    public async Task OptionsOpenATrustServiceSessionAndNoProviderIsFoundWithoutTheSignersCpf()
    {
        using var scope = host.Services.CreateScope();

        var options = await controller<CertificatesController>(scope).GetOptions(wantsReusableSession: true, organizationId: org.Id);

        Assert.False(string.IsNullOrEmpty(options.TspSession.SessionId));
        Assert.Empty(options.TspSession.Services);
        Assert.False(options.TspSession.ViaCloudhub);
    }
}
