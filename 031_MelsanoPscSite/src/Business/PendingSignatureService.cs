/*
 * Drives the pending-signature flow. It loads a pending signature after checking that the user is
 * paired with its certificate, and builds a ticketed document link. Before signing it checks the
 * certificate and expiry and produces the hash data. Afterwards it records the completed signature
 * and reports the conclusion to the configured external API before saving.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.Notifications;
using Melsano.Psc.Api.PendingSignatures;
using Melsano.Psc.Api.Signatures;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Services.TicketProviders;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Business;

public class PendingSignatureService(AppDbContext dbContext, ExceptionBuilder exception, ILogger<PendingSignatureService> logger,
    ConfigurationService configurationService, UserService userService, PendingSignatureRepository pendingSignatureRepository,
    CertificateNotificationService certificateNotificationService,
    PendingSignatureDocumentTicketProvider pendingSignatureDocumentTicketProvider, ModelConverter modelConverter,
    IOptions<PendingSignaturesConfig> pendingSignaturesConfig, IApiSender apiSender)
{
    public async Task<PendingSignature> GetPairedPendingSignatureAsync(Guid pendingSignatureId, User user)
    {
        var pendingSignature = await pendingSignatureRepository.SelectByIdWithCertificateRequiredAsync(pendingSignatureId);

        await userService.EnsureUserIsPairedWithCertificateAsync(user, pendingSignature.CertificateNotification.Certificate.Id);

        return pendingSignature;
    }

    public PendingSignatureDocumentModel CreatePendingSignatureDocumentModel(PendingSignature pendingSignature)
    {
        // Returns null when no document blob is stored, so no download link is offered.
        if (pendingSignature.DocumentContentBlobId == null)
        {
            return null;
        }

        var ticket = pendingSignatureDocumentTicketProvider.Create(pendingSignature.Id);

        // Because the relative path starts with "/", any path on AppOrSiteUri is replaced, giving
        // host/api/pending-signatures/document?ticket=... with the ticket URL-encoded by the query
        // collection.
        var url = new Uri(configurationService.AppOrSiteUri, "/api/pending-signatures/document");
        var uriBuilder = new UriBuilder(url);
        var qs = System.Web.HttpUtility.ParseQueryString(string.Empty);
        qs.Add("ticket", ticket);
        uriBuilder.Query = qs.ToString();

        return new PendingSignatureDocumentModel
        {
            DocumentTicket = ticket,
            DocumentUri = uriBuilder.Uri
        };
    }

    public async Task<ToSignHashData> CreateToSignHashDataAsync(PendingSignature pendingSignature, SignatureAuthorizationClaims signatureClaimsPrincipal)
    {
        // The certificate in the signing claims must be the one the pending signature's
        // notification was issued for.
        if (signatureClaimsPrincipal.CertificateId != pendingSignature.CertificateNotification.CertificateId)
        {
            throw exception.Api(ErrorCodes.AccessDeniedForSignature, null);
        }

        // The expiry status is refreshed before the check, so a notification that has just expired
        // is rejected here.
        await certificateNotificationService.UpdateStatusIfExpiredAsync(pendingSignature.CertificateNotification, true);
        certificateNotificationService.EnsureNotExpiredOrCompleted(pendingSignature.CertificateNotification);

        return new ToSignHashData
        {
            Id = $"pendingSignature-{pendingSignature.Id}",
            Alias = $"pendingSignature-{pendingSignature.Id}",
            Hash = pendingSignature.HashToBeSigned,
            HashAlgorithm = pendingSignature.DigestAlgorithm.Oid,
            SignatureFormat = SignatureFormats.Pkcs7
        };
    }

    /// <summary>
    /// The completed signature is recorded from the first entry of the response; an empty list
    /// makes First throw. A missing conclusion configuration throws before anything is sent. An API
    /// failure is logged and rethrown as an API error exposing the URL and auth type.
    /// </summary>
    public async Task ProcessSignatureConclusionAsync(PendingSignature pendingSignature, SignatureResponseModel signatureResponse)
    {
        await pendingSignatureRepository.UpdateCompletedPendingSignatureAsync(pendingSignature, signatureResponse.Signatures.First(), false);

        if (!pendingSignaturesConfig.Value.IsConclusionApiConfigured())
        {
            throw exception.Api(ErrorCodes.PendingSignatureConclusionApiIsNotConfigured, null);
        }

        try
        {
            await apiSender.SendAsync(pendingSignaturesConfig.Value.ConclusionApi, modelConverter.ToPendingSignatureConcludedModel(pendingSignature));
        }
        catch (Exception exc)
        {
            logger.LogError(exc, "Failed to process PendingSignature conclusion API: {Url}", pendingSignaturesConfig.Value.ConclusionApi.Url);
            throw exception.Api(ErrorCodes.CannotProcessPendingSignatureConclusionApi, new { pendingSignaturesConfig.Value.ConclusionApi.Url, pendingSignaturesConfig.Value.ConclusionApi.AuthType });
        }

        // Reached only after the conclusion API call succeeds.
        await dbContext.SaveChangesAsync();
    }
}
