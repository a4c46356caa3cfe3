using System.Net;
using System.Net.Http.Json;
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
/// Signatures: PAdES and XML (through their controllers) and CAdES (through the site's signature service)
/// signatures started on the site go up to the PKI SDK, which refuses without its licence; the
/// visual-representation presets are served without it, a certificate login gets its challenge
/// but its completion is refused (its start is the signature session creators'), a signature of an uploaded
/// file named by its blob token alone goes up to the licence, and a signature inspection is refused at its
/// trust anchors.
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

    [Fact]
    public async Task Xml_start_stops_at_the_pki_sdk_licence()
    {
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=Ana", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        using var scope = host.Services.CreateScope();
        var xml = controller<XmlSignatureController>(scope);

        var refusal = await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => xml.Start(new Melsano.TelreTo.Api.XmlSignature.FullXmlSignaturePostRequest { Xml = "<order id=\"1\"/>"u8.ToArray(), Certificate = certificate.RawData, SignaturePolicyId = StandardXmlSignaturePolicies.XmlDSigBasic }));

        Assert.Contains("license", refusal.Message, StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task Inspection_stops_at_the_pki_sdk_licence()
    {
        using var scope = host.Services.CreateScope();
        var inspection = controller<SignatureInspectionController>(scope);

        // the default security context's trust anchors are the PKI SDK's core store, whose type
        // initializer is refused without the licence (the same refusal for the rest of the process)
        var refusal = await Assert.ThrowsAsync<TypeInitializationException>(() => inspection.InspectSignature(new() { File = new FileReferenceModel { Content = "%PDF-1.4"u8.ToArray() } }));

        Assert.IsType<Melsano.Pki.LicenseException>(refusal.InnerException);
    }

    [Fact]
    public void Visual_positioning_presets_give_the_footnote_and_its_bottom_up_form()
    {
        using var scope = host.Services.CreateScope();
        var presets = controller<PadesVisualPositioningPresetsController>(scope);

        var footnote = presets.GetFootnote(rows: 2);
        var bottomUp = presets.GetFootnoteBottomUp(pageNumber: 2);

        Assert.Equal(-1, footnote.PageNumber); // the last page
        Assert.NotNull(footnote.Auto.SignatureRectangleSize);
        Assert.Equal(2, bottomUp.PageNumber);
        Assert.Equal(PadesMeasurementUnits.Centimeters, bottomUp.MeasurementUnits);
        Assert.Equal(AutoPositioningVerticalDirections.BottomUp, bottomUp.Auto.VerticalDirection);
        Assert.Equal((4.2, 1.8), (bottomUp.Auto.SignatureRectangleSize.Width, bottomUp.Auto.SignatureRectangleSize.Height));
    }

    [Fact]
    public async Task Signature_of_a_file_named_by_its_upload_blob_token_alone_stops_at_the_pki_sdk_licence()
    {
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=Ana", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        using var scope = host.Services.CreateScope();
        var uploads = controller<UploadController>(scope);
        var form = new MultipartFormDataContent { { new StringContent("contract.txt"), "name" }, { new StringContent("text/plain"), "contentType" }, { new ByteArrayContent("contract"u8.ToArray()), "file", "contract.txt" } };
        uploads.Request.ContentType = form.Headers.ContentType!.ToString();
        uploads.Request.Body = await form.ReadAsStreamAsync();
        var uploaded = await uploads.Upload();

        // the file's MIME type is the uploaded blob's, read from its token
        var refusal = await Assert.ThrowsAnyAsync<Exception>(() => controller<SignatureController>(scope).PrepareSignature(new Melsano.TelreTo.Api.Signature.PrepareSignatureRequest
        {
            File = new FileReferenceModel { BlobToken = uploaded.BlobToken },
            Certificate = new CertificateReferenceModel { Content = certificate.RawData },
        }));
        Assert.IsType<Melsano.Pki.LicenseException>(refusal is TypeInitializationException t ? t.InnerException : refusal);
    }

    [Fact]
    public async Task Certificate_login_issues_a_challenge_and_its_completion_stops_at_the_pki_sdk_licence()
    {
        using var rsa = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=Ana", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        // the start answers the roles that create signature sessions, not a viewer
        Assert.Equal(HttpStatusCode.OK, (await (await callerAsync(Roles.CredentialRequester)).PostAsJsonAsync("api/v2/authentication", new { })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await (await callerAsync(Roles.Viewer)).PostAsJsonAsync("api/v2/authentication", new { })).StatusCode);
        using var scope = host.Services.CreateScope();
        var login = controller<AuthenticationController>(scope);

        var challenge = await login.Prepare(new Melsano.TelreTo.Api.Authentication.PrepareAuthenticationRequest());
        var signature = rsa.SignHash(challenge.ToSignHash.Value, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

        Assert.False(string.IsNullOrEmpty(challenge.State));
        await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => login.Complete(new() { State = challenge.State, Certificate = certificate.RawData, Signature = signature }));
    }
}
