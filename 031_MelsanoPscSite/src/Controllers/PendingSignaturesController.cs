/*
 * Serves a pending signature to its signer, streams the pending signature's document through a
 * ticket, and completes the signature. The two authenticated actions first resolve the caller with
 * BusinessService.CheckUserDeviceAsync, requiring a valid device. They then load the pending
 * signature with GetPairedPendingSignatureAsync using that user, so lookups are scoped to the
 * signer. The document download has no user check; the ticket is its only gate, and the ticket
 * provider turns it back into a pending signature id. Completion runs the certificate usage
 * session, certificate, hash preparation, signing, session deletion and conclusion processing in
 * that fixed order.
 */
using Melsano.Pki;
using Melsano.Psc.Api;
using Melsano.Psc.Api.AuthorizationRequest;
using Melsano.Psc.Api.PendingSignatures;
using Melsano.Psc.Api.Signatures;
using Melsano.Psc.Site.Authorization;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Services.TicketProviders;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Site.Controllers;

/// <summary>
/// Both action routes are relative to api/pending-signatures except the document download, whose
/// template starts with a slash and is therefore absolute.
/// </summary>
[Route("api/pending-signatures")]
[ApiController]
public class PendingSignaturesController : BusinessController
{
    private readonly ModelConverter mc;
    private readonly ExceptionBuilder exception;
    private readonly BlobStorage blobStorage;
    private readonly CertificateRepository certificateRepository;
    private readonly PendingSignatureRepository pendingSignatureRepository;
    private readonly PendingSignatureService pendingSignatureService;
    private readonly PendingSignatureDocumentTicketProvider pendingSignatureDocumentTicketProvider;
    private readonly CertificateUsageSessionService certificateUsageSessionService;
    private readonly SignatureService signatureService;

    public PendingSignaturesController(
        ModelConverter mc,
        ExceptionBuilder exception,
        BusinessService businessService,
        BlobStorage blobStorage,
        CertificateRepository certificateRepository,
        PendingSignatureRepository pendingSignatureRepository,
        PendingSignatureService pendingSignatureService,
        PendingSignatureDocumentTicketProvider pendingSignatureDocumentTicketProvider,
        CertificateUsageSessionService certificateUsageSessionService,
        SignatureService signatureService)
        : base(businessService)
    {
        this.mc = mc;
        this.exception = exception;
        this.blobStorage = blobStorage;
        this.certificateRepository = certificateRepository;
        this.pendingSignatureRepository = pendingSignatureRepository;
        this.pendingSignatureService = pendingSignatureService;
        this.pendingSignatureDocumentTicketProvider = pendingSignatureDocumentTicketProvider;
        this.certificateUsageSessionService = certificateUsageSessionService;
        this.signatureService = signatureService;
    }


    /// <summary>
    /// The returned model combines the pending signature with a document model that
    /// PendingSignatureService builds from it; a caller whose device check fails never reaches the
    /// lookup.
    /// </summary>
    [HttpGet("{pendingSignatureId}")]
    public async Task<PendingSignatureModel> GetPendingSignature([FromRoute] Guid pendingSignatureId)
    {
        // Check user and device
        var (user, _) = await this.BusinessService.CheckUserDeviceAsync(this.Request, ensureValidDevice: true);

        // Try to find the pending signature filtering by signer user
        var pendingSignature = await this.pendingSignatureService.GetPairedPendingSignatureAsync(pendingSignatureId, user);

        // Create model
        var documentThumbnail = this.pendingSignatureService.CreatePendingSignatureDocumentModel(pendingSignature);

        // Return
        return this.mc.ToModel(pendingSignature, documentThumbnail);
    }

    /// <summary>
    /// AllowAnonymous means no signed-in user is needed, so any caller whose ticket Validate
    /// accepts gets the bytes. The content type comes from the stored entity, and the file name is
    /// doc- followed by the GUID, with no extension.
    /// </summary>
    [AllowAnonymous]
    [HttpGet("/api/pending-signatures/document")]
    public async Task<IActionResult> GetPendingSignatureDocumentFile(string ticket)
    {
        // Validate ticket
        var pendingSignatureId = this.pendingSignatureDocumentTicketProvider.Validate(ticket);

        // Get pending signature
        var pendingSignature = await this.pendingSignatureRepository.SelectByIdAsync(pendingSignatureId);

        // Retrieve content from blob storage
        var content = await this.blobStorage.GetAsync(BlobStorageFolders.PendingSignatureDocuments, pendingSignature.DocumentContentBlobId.ToString());

        // Return as file
        return this.File(content, pendingSignature.DocumentContentType, $"doc-{pendingSignatureId}");
    }

    /// <summary>
    /// The certificate usage session must be tied to the caller's access token but need not carry
    /// consent confirmation. The certificate is found from the session's managed certificate id,
    /// never from the request body.
    /// </summary>
    [HttpPost("{pendingSignatureId}")]
    public async Task<SignatureResponseModel> CompleteSignature([FromRoute] Guid pendingSignatureId, ConsentData data)
    {
        // Check user and device
        (User? user, var device) = await this.BusinessService.CheckUserDeviceAsync(this.Request, ensureValidDevice: true);

        // Recover certificate usage session
        var (sessionData, ampliaSession) = await this.certificateUsageSessionService.GetAsync(data.CertificateUsageSession, device?.Id, user, requireAccessTokenToBeAssociated: true, requireConsentConfirmation: false);

        // Get certificate
        var certificate = await this.certificateRepository.SelectByManagedCertificateIdRequiredAsync(sessionData.ManagedCertificateId);

        // Try to find the pending signature filtering by signer user
        var pendingSignature = await this.pendingSignatureService.GetPairedPendingSignatureAsync(pendingSignatureId, user);

        // Handle signature
        var signatureClaims = new SignatureAuthorizationClaims(certificate.Id, sessionData.SerializedAmpliaSession, Scopes.SingleSignature, null);
        // The same claims object, with SingleSignature scope and the session's serialized Amplia
        // session, feeds both hash preparation and signing, so both steps see one certificate and
        // one session.
        var toSignHash = await this.pendingSignatureService.CreateToSignHashDataAsync(pendingSignature, signatureClaims);
        // The hash is wrapped in a one-item list because the signing service works on batches. If
        // signing throws, the session deletion and conclusion steps never run. Otherwise the
        // session data is removed before ProcessSignatureConclusionAsync receives the signing
        // result.
        var res = await this.signatureService.HandleSignaturesAsync(new List<ToSignHashData> { toSignHash }, signatureClaims);

        // Remove certificate usage session data
        await this.certificateUsageSessionService.DeleteSessionDataAsync(sessionData);

        // Finish pending signature (webhook, emails etc)
        await this.pendingSignatureService.ProcessSignatureConclusionAsync(pendingSignature, res);

        // Return
        return res;
    }
}
