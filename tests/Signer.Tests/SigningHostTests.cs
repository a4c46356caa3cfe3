using Melsano.Pki;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Signer.Tests;

/// <summary>
/// Signing jobs through the site's own registrations, behind the PKI SDK licence stop.
/// </summary>
public class SigningHostTests : SignerHostTests
{
    [Fact]
    public async Task ElectronicSignatureSealIsTheSitesOwnCertificateGeneratedOnceAndStopsAtThePkiLicence()
    {
        using var scope = host.Services.CreateScope();
        var certificates = scope.ServiceProvider.GetRequiredService<ElectronicSignatureCertificateService>();
        var blobStorage = scope.ServiceProvider.GetRequiredService<BlobStorage>();

        await Assert.ThrowsAsync<LicenseException>(() => certificates.GetCertificateAsync());
        var kept = await blobStorage.GetIfExistsAsync(BlobStorageFolders.Certificates, "electronic-signature-certificate");
        await Assert.ThrowsAsync<LicenseException>(() => certificates.GetCertificateAsync());

        Assert.NotNull(kept);
        Assert.Equal(kept, await blobStorage.GetIfExistsAsync(BlobStorageFolders.Certificates, "electronic-signature-certificate"));
    }

    [Fact]
    public async Task IdDocumentScanNeedsAValidBiometricConsentWhereRequiredAndTheSignersCompletedScanSession()
    {
        using var scope = host.Services.CreateScope();
        var consents = scope.ServiceProvider.GetRequiredService<BiometricConsentService>();
        var datavalid = scope.ServiceProvider.GetRequiredService<IOptions<DatavalidConfig>>().Value;
        var signer = new User { Id = ana.Id, Identifier = "52998224725" };
        var request = new BiometricConsentRegistrationRequest { AuthenticationId = Guid.NewGuid() };
        var doc = new Document { Id = Guid.NewGuid() };

        datavalid.RequiresConsent = true;
        var noConsent = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => consents.EnsureIdDocumentConsentAsync(signer, request, null, doc));
        datavalid.RequiresConsent = false;
        var noSession = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => consents.EnsureIdDocumentConsentAsync(signer, request, null, doc));

        Assert.Equal(ErrorCodes.BiometricConsentNotAccepted, noConsent.ErrorCode);
        Assert.Equal(ErrorCodes.BIO_SESSION_MISSING, noSession.ErrorCode);
    }
}
