/*
 * Runs electronic-signature services from a fresh scope of the shared host, with electronic
 * signatures enabled and the e-mail code channel capped at two sends. Each test resolves services
 * or a controller from its scope and builds its data with the host's fixture user and
 * organization. It then checks either a domain error code or that the flow gets as far as the PKI
 * licence, which ends it with a LicenseException in this host. The helper at the end stores an
 * in-progress document whose single action needs an e-mail token.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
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
    /// <summary>
    /// MaxEmails=2 is the limit the SMS-and-email test runs into: two e-mail sends pass and the
    /// third is refused.
    /// </summary>
    protected override string[] Settings => ["--ElectronicSignature:Enabled=true", "--ElectronicSignatureAuthenticationCode:MaxEmails=2"];

    [Fact]
    public async Task ElectronicSignatureSealIsTheSitesOwnCertificateGeneratedOnceAndStopsAtThePkiLicence()
    {
        using var scope = host.Services.CreateScope();
        var certificates = scope.ServiceProvider.GetRequiredService<ElectronicSignatureCertificateService>();
        var blobStorage = scope.ServiceProvider.GetRequiredService<BlobStorage>();

        // The first call stores the generated certificate in blob storage before it fails at the
        // licence, so the blob read next exists even though the call threw.
        await Assert.ThrowsAsync<LicenseException>(() => certificates.GetCertificateAsync());
        var kept = await blobStorage.GetIfExistsAsync(BlobStorageFolders.Certificates, "electronic-signature-certificate");
        await Assert.ThrowsAsync<LicenseException>(() => certificates.GetCertificateAsync());

        Assert.NotNull(kept);
        // The blob read after the second call equals the one kept after the first, so the second
        // call reused the stored certificate instead of replacing it.
        Assert.Equal(kept, await blobStorage.GetIfExistsAsync(BlobStorageFolders.Certificates, "electronic-signature-certificate"));
    }

    [Fact]
    public async Task IdDocumentScanNeedsAValidBiometricConsentWhereRequiredAndTheSignersCompletedScanSession()
    {
        using var scope = host.Services.CreateScope();
        var consents = scope.ServiceProvider.GetRequiredService<BiometricConsentService>();
        // The test relies on the service reading this same options instance, so flipping
        // RequiresConsent below changes its behaviour between the two calls.
        var datavalid = scope.ServiceProvider.GetRequiredService<IOptions<DatavalidConfig>>().Value;
        var signer = new User { Id = ana.Id, Identifier = "52998224725" };
        var request = new BiometricConsentRegistrationRequest { AuthenticationId = Guid.NewGuid() };
        // The document and the AuthenticationId are new, so no completed scan session exists for
        // them.
        var doc = new Document { Id = Guid.NewGuid() };

        datavalid.RequiresConsent = true;
        // With consent required and null passed as the third argument, the call fails with the
        // consent error rather than the session one.
        var noConsent = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => consents.EnsureIdDocumentConsentAsync(signer, request, null, doc));
        datavalid.RequiresConsent = false;
        // With consent not required, the same call gets past consent and fails because no
        // completed scan session exists for the random AuthenticationId.
        var noSession = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => consents.EnsureIdDocumentConsentAsync(signer, request, null, doc));

        Assert.Equal(ErrorCodes.BiometricConsentNotAccepted, noConsent.ErrorCode);
        Assert.Equal(ErrorCodes.BIO_SESSION_MISSING, noSession.ErrorCode);
    }

    [Fact]
    public async Task ElectronicSignatureWithAnEmailCodeSentToTheActionsAddressRefusesAWrongCodeAndWithTheSentOneSealsUpToThePkiLicence()
    {
        var (doc, signer) = await electronicSignatureDocumentAsync();
        using var scope = host.Services.CreateScope();
        // Ana signed in to the organization, as the controllers' requests are.
        var claims = controller<Melsano.Signer.Site.Controllers.FlowsController>(scope).User;
        // Stores a PDF under the document's FileStorageId so signing has a file to work on when it
        // reaches sealing.
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Documents, doc.FileStorageId, pdf());
        var documents = scope.ServiceProvider.GetRequiredService<DocumentService>();

        // Sends the action's e-mail code (no resend, e-mail channel); the code row and a
        // notification row are written to the database, and the next lines read them back.
        await scope.ServiceProvider.GetRequiredService<ElectronicSignatureAuthenticationService>().SendFlowActionAuthenticationCodeAsync(signer.Id, false, RecipientType.Email, claims);
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var code = (await db.Set<ElectronicSignatureAuthenticationCode>().SingleAsync(c => c.FlowActionId == signer.Id)).Code;
        Assert.Equal(ana.EmailAddress, (await db.Notifications.SingleAsync(n => n.UserId == ana.Id)).Recipient);
        // The wrong code is chosen to differ from the sent one: if the sent code is 000000 the
        // test uses 000001, otherwise 000000, so the request can never match by chance.
        var wrong = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => documents.ElectronicSignatureAsync(doc.Id, new ElectronicSignatureRequest { FlowActionId = signer.Id, EmailCode = code == "000000" ? "000001" : "000000" }, "127.0.0.1"));

        Assert.Equal(ErrorCodes.VALIDATION_CODE_NOT_FOUND, wrong.ErrorCode);
        // With the sent code, validation passes and signing goes on to sealing, where it stops at
        // the licence.
        await Assert.ThrowsAsync<LicenseException>(() => documents.ElectronicSignatureAsync(doc.Id, new ElectronicSignatureRequest { FlowActionId = signer.Id, EmailCode = code }, "127.0.0.1"));
    }

    [Fact]
    public async Task AuthenticationCodeBySmsNeedsAPhoneAndIsSentNoMoreTimesThanTheChannelsLimit()
    {
        var (_, signer) = await electronicSignatureDocumentAsync();
        using var scope = host.Services.CreateScope();
        var claims = controller<Melsano.Signer.Site.Controllers.FlowsController>(scope).User;
        var codes = scope.ServiceProvider.GetRequiredService<ElectronicSignatureAuthenticationService>();

        // The helper's action has no Phone, so the SMS channel is refused before anything is sent.
        var noPhone = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => codes.SendFlowActionAuthenticationCodeAsync(signer.Id, false, RecipientType.Sms, claims));
        await codes.SendFlowActionAuthenticationCodeAsync(signer.Id, false, RecipientType.Email, claims);
        // The resend is the second e-mail send; with MaxEmails=2 both sends are accepted.
        await codes.SendFlowActionAuthenticationCodeAsync(signer.Id, true, RecipientType.Email, claims);
        // A third send goes over the two-send limit; the error code it raises is checked below.
        var third = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => codes.SendFlowActionAuthenticationCodeAsync(signer.Id, true, RecipientType.Email, claims));

        Assert.Equal(ErrorCodes.USER_HAS_NO_PHONE, noPhone.ErrorCode);
        Assert.Equal(ErrorCodes.MAX_SMS_EXCEEDED, third.ErrorCode);
    }

    /// <summary>An electronic-signature document in progress whose one signer, Ana, must give an e-mail code.</summary>
    private async Task<(Document, Melsano.Signer.Site.Entities.Signer)> electronicSignatureDocumentAsync()
    {
        // Requiring EmailToken is what makes the electronic-signature call demand an EmailCode for
        // this action.
        var signer = new Melsano.Signer.Site.Entities.Signer
        {
            Id = Guid.NewGuid(), Step = 1, Status = ActionStatus.Pending, UserId = ana.Id, EmailAddress = ana.EmailAddress,
            RequiredAuthenticationToSignElectronically = [AuthenticationTypes.EmailToken],
        };
        // Key is the first ten hex characters of a new GUID, so each test's document has its own
        // key; the signer is attached through FlowActions so addAsync saves both together.
        var doc = new Document
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1,
            MimeType = "application/pdf", ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.InProgress,
            SignedDocument = new SignedDocument { Id = Guid.NewGuid() }, CreatedById = ana.Id, SubscriptionId = org.Id,
            SignatureType = SignatureTypes.ElectronicSignature, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now,
            FlowActions = [signer],
        };
        await addAsync(doc);
        return (doc, signer);
    }
}
