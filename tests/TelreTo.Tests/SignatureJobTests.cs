using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.CadesSignature;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Signatures: PAdES (through its controller) and CAdES (through the site's signature service)
/// signatures started on the site go up to the PKI SDK, which refuses without its licence.
/// </summary>
public class SignatureJobTests : TelreToHostTests
{
    [Fact]
    public async Task Cades_start_stops_at_the_pki_sdk_licence()
    {
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=Ana", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        using var scope = host.Services.CreateScope();
        controller<SignatureController>(scope); // the request (subscription, agent) as the signature controllers have it
        var signatures = scope.ServiceProvider.GetRequiredService<SignatureCompatibilityService>();

        var refusal = await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => signatures.StartCmsSignatureAsync(new FileReferenceModel { Content = "document"u8.ToArray() }, null,
            new CadesSignaturePostRequestV1 { Certificate = certificate.RawData, SignaturePolicyId = StandardCadesSignaturePolicies.CadesBes }, null));

        Assert.Contains("license", refusal.Message, StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task Pades_start_stops_at_the_pki_sdk_licence()
    {
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=Ana", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        using var scope = host.Services.CreateScope();
        var pades = controller<PadesSignatureController>(scope);

        var refusal = await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => pades.Start(new PadesSignaturePostRequestV1 { PdfToSign = "%PDF-1.4"u8.ToArray(), Certificate = certificate.RawData, SignaturePolicyId = StandardPadesSignaturePolicies.Basic }));

        Assert.Contains("license", refusal.Message, StringComparison.OrdinalIgnoreCase);
    }
}
