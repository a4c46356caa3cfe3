using System.Security.Claims;
using Melsano.Pki;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Services.Csc;

/// <summary>
/// Remote signing through a CSC provider (written from CscController's calls): the user's credentials and their
/// certificates at the provider; the site's certificate signatures (of a document, by link, of the terms of use,
/// of uploaded files and of batches) started with a credential's certificate and completed with the signature the
/// provider makes of the started hash, on the authorization code the user got at the provider's page.
/// </summary>
public class CscService(
    CscClientService cscClient,
    BusinessService business,
    DocumentService documentService,
    DocumentRepository documentRepository,
    DocumentBatchService batchService,
    FlowActionTicketProvider flowActionTicketProvider,
    ModelConverter mc,
    SignatureService signatureService,
    TermsOfUseRepository termsOfUseRepository,
    UserRepository userRepository,
    BlobStorage blobStorage,
    AppDbContext dbContext,
    IJobScheduler jobScheduler,
    ExceptionBuilder exception)
{
    /// <summary>
    /// The user's credentials and the provider's page where the user authorizes their use (the callback hands
    /// back the user id as the state). Without a signed-in caller the ticket of the caller's action must be valid.
    /// </summary>
    public async Task<CscUserCredentialsResponse> GetUserCredentialsAsync(CscServiceConfig config, string userId, string ticket = null)
    {
        if (business.AgentUserIdIfAny() == null)
        {
            await flowActionTicketProvider.DecodeAsync(ticket);
        }
        var credentials = await cscClient.ListCredentialsAsync(config, userId);
        return new CscUserCredentialsResponse
        {
            CredentialIds = credentials.CredentialIds ?? [],
            AuthorizationUrl = cscClient.GetAuthorizationUrl(config, userId).ToString(),
        };
    }

    /// <summary>
    /// The certificates of the given credentials of the user.
    /// </summary>
    public async Task<CscUserCertificatesResponse> GetUserCertificatesAsync(CscServiceConfig config, string userId, CscUserCertificatesRequest request)
    {
        var certificates = new List<CscCertificateModel>();
        foreach (var credentialId in request.CredentialIds ?? [])
        {
            certificates.Add(mc.ToModel(PKCertificate.Decode(await getCertificateAsync(config, credentialId)), credentialId));
        }
        return new CscUserCertificatesResponse { Certificates = certificates };
    }

    public async Task<StartSignatureResponse> StartSignatureAsync(CscServiceConfig config, CscStartSignatureRequest request, Guid docId)
    {
        request.Certificate = await getCertificateAsync(config, request.CredentialId);
        return await documentService.StartDocumentSignatureAsync(docId, request);
    }

    public async Task<CompleteSignatureResponse> CompleteSignatureAsync(CscServiceConfig config, CscCompleteSignatureRequest request, Guid docId, string ipAddress)
    {
        var signature = await signHashAsync(config, request);
        var doc = await documentRepository.SelectByIdAsync(docId);
        return await documentService.CompleteDocumentSignatureAsync(doc, signature, ipAddress);
    }

    public async Task<StartSignatureResponse> StartPublicSignatureAsync(CscServiceConfig config, PublicCscStartSignatureRequest request, string key, string ipAddress)
    {
        var start = new PublicStartSignatureRequest
        {
            Certificate = await getCertificateAsync(config, request.CredentialId),
            Ticket = request.Ticket,
            UserId = request.UserId,
            FlowActionId = request.FlowActionId,
        };
        return await documentService.StartPublicDocumentSignatureAsync(key, start, ipAddress);
    }

    public async Task<CompleteSignatureResponse> CompletePublicSignatureAsync(CscServiceConfig config, CscCompleteSignatureRequest request, string key, string ipAddress)
    {
        var signature = await signHashAsync(config, request);
        var doc = await documentRepository.SelectByKeyAsync(key, ipAddress);
        return await documentService.CompleteDocumentSignatureAsync(doc, signature, ipAddress, true);
    }

    /// <summary>
    /// The signed-in user's signature of the current terms of use version (as the terms of use certificate
    /// signature starts it: only the current version, its file signed as a PDF, the version kept for the completion).
    /// </summary>
    public async Task<StartSignatureResponse> StartTermsOfUseSignatureAsync(CscServiceConfig config, TermsOfUseStartCscSignatureRequest request)
    {
        var currentTerm = await termsOfUseRepository.GetCurrentTermsVersionAsync();
        if (currentTerm.Id != request.VersionId)
            throw exception.Api(ErrorCodes.TermsOfUseVersionNotFound);
        var certificate = CertificateUtilities.DecodePKCertificateExternal(await getCertificateAsync(config, request.CredentialId), exception);
        var file = (await blobStorage.GetStreamAsync(BlobStorageFolders.TermsOfUse, currentTerm.StorageId)).ToMemoryStream();
        return await signatureService.StartSignatureAsync(file, "application/pdf", certificate, business.UserAgent(), null, null,
            new SignatureCallbackArgument { TermsOfUseVersionId = request.VersionId }, true, null);
    }

    /// <summary>
    /// Completes the terms of use signature: the signed file is kept as the user's acceptance of the version,
    /// with the evidences of the request (the signed-in account's), and the signature process is cleaned up afterwards.
    /// </summary>
    public async Task<CompleteSignatureResponse> CompleteTermsOfUseSignatureAsync(CscServiceConfig config, CscCompleteSignatureRequest request, string ipAddress)
    {
        var signature = await signHashAsync(config, request);
        var (response, dto) = await signatureService.CompleteSignatureAsync(signature.Token, signature.Signature, "application/pdf");
        if (!response.Success)
            return response;

        var user = business.UserAgent();
        var versionId = dto.CallbackArgument.TermsOfUseVersionId;
        user.MostRecentAcceptedTermsOfUseVersionId = versionId;
        var evidences = await documentService.GetSignatureEvidencesModelAsync(request.Evidences, ipAddress, null, null, null);
        var (evidencesStorageId, evidencesSha256) = await documentService.SaveEvidencesFileAsync(evidences);
        var signedTerm = new SignedTermsOfUse
        {
            StorageId = Guid.NewGuid().ToString(),
            UserId = user.Id,
            TermsOfUseVersionId = versionId,
            CreationDate = DateTimeOffset.Now,
            EvidencesStorageId = evidencesStorageId,
            EvidencesSha256 = evidencesSha256,
        };
        dbContext.SignedTermsOfUse.Add(signedTerm);
        await blobStorage.PutAsync(BlobStorageFolders.SignedTermsOfUse, signedTerm.StorageId, dto.Content);
        var subscription = await userRepository.GetUserPersonalSubscriptionAsync(user.Id);
        business.AddEvent(EventTypes.SignTerms, versionId, subscription.Id, $"TermOfUseVersion: {versionId}");
        await dbContext.SaveChangesAsync();

        jobScheduler.Enqueue<IDeleteSignatureProcessJob>(j => j.RunAsync(signature.Token, dto.CallbackArgument.TransferDataStorageId, JobCancellationToken.Null));
        return response;
    }

    /// <summary>
    /// Starts the fast signature of each file with the credential's certificate: the files to sign with their
    /// tokens and, in the same order, the hashes the provider signs.
    /// </summary>
    public async Task<CscFastSignatureBatchStartResponse> StartFastSignatureBatchAsync(CscServiceConfig config, CscFastSignatureBatchStartRequest request, ClaimsPrincipal user)
    {
        var certificate = await getCertificateAsync(config, request.CredentialId);
        var response = new CscFastSignatureBatchStartResponse { Files = [], ToSignHashes = [] };
        foreach (var file in request.Files ?? [])
        {
            var started = await documentService.StartFastSignatureAsync(new StartFastSignatureRequest
            {
                File = file, Certificate = certificate, UserTimeZoneOffset = request.UserTimeZoneOffset, Title = request.Title,
            }, user);
            response.Files.Add(new BatchFileToSignModel { File = file, Token = started.Token });
            response.ToSignHashes.Add(started.ToSignHash);
        }
        return response;
    }

    /// <summary>
    /// The provider signs the started files' hashes at once; each file's fast signature is completed with its
    /// signature into a document.
    /// </summary>
    public async Task<CscFastSignatureBatchCompletionResponse> CompleteFastSignatureBatchAsync(CscServiceConfig config, CscFastSignatureBatchCompletionRequest request, ClaimsPrincipal user)
    {
        var signedHashes = await signHashesAsync(config, request.CredentialId, request.Code, request.ToSignHashes);
        var response = new CscFastSignatureBatchCompletionResponse { Results = [] };
        for (var i = 0; i < request.Files.Count; i++)
        {
            response.Results.Add(await documentService.CompleteFastSignatureAsync(new CompleteFastSignatureRequestDto(request, request.Files[i], signedHashes[i]), user));
        }
        return response;
    }

    /// <summary>
    /// A certificate signature batch with the credential's certificate; the provider and credential are kept
    /// with it for its completion.
    /// </summary>
    public async Task<SignatureBatch> CreateSignatureBatchAsync(CscServiceConfig config, CscSignatureBatchCreationRequest request, string provider)
    {
        request.Certificate = await getCertificateAsync(config, request.CredentialId);
        return await batchService.CreateSignatureBatchAsync(request, mc.ToCscSignatureBatchArgumentsModel(provider, request.CredentialId));
    }

    /// <summary>
    /// The provider signs the hashes the batch prepared with the batch's credential; the batch's completion
    /// takes the signatures.
    /// </summary>
    public async Task CompleteSignatureBatchAsync(CscServiceConfig config, SignatureBatch batch, CscSignatureBatchCompletionRequest request, string ipAddress)
    {
        var arguments = await batchService.GetBatchArgumentsAsync(batch);
        var toSign = (await batchService.GetBatchToSignHashesAsync(batch)).Results.FindAll(r => r.Success && r.Result?.Success == true)
            .ConvertAll(r => new BatchDocumentToSignModel { DocumentId = r.DocumentId, ToSignHash = r.Result.ToSignHash, Token = r.Result.Token });
        var signedHashes = await signHashesAsync(config, arguments.Csc.CredentialId, request.Code, toSign.ConvertAll(t => t.ToSignHash));
        await batchService.StartSignatureCompletionAsync(batch, new CompleteBatchSignaturesRequest
        {
            Signatures = toSign.ConvertAll(t => mc.ToModel(t, signedHashes)),
            Evidences = request.Evidences,
            SendNotifications = request.SendNotifications,
        }, ipAddress);
    }

    /// <summary>
    /// The credential's signing certificate (the first the provider lists).
    /// </summary>
    private async Task<byte[]> getCertificateAsync(CscServiceConfig config, string credentialId)
    {
        var info = await cscClient.GetCredentialInfoAsync(config, credentialId);
        return Convert.FromBase64String(info.Certificate.Certificates[0]);
    }

    /// <summary>
    /// The completion of a started signature with the provider's signature of its hash.
    /// </summary>
    private async Task<CompleteSignatureRequest> signHashAsync(CscServiceConfig config, CscCompleteSignatureRequest request)
    {
        var signed = await signHashesAsync(config, request.CredentialId, request.Code, [request.ToSignHash]);
        return new CompleteSignatureRequest { Signature = signed[0].Signature, Token = request.Token, Evidences = request.Evidences };
    }

    /// <summary>
    /// The user's authorization code is exchanged for the token that activates the credential; the provider signs
    /// the hashes with it, each signature paired with its hash.
    /// </summary>
    private async Task<List<CscSignedHashDto>> signHashesAsync(CscServiceConfig config, string credentialId, string code, List<byte[]> hashes)
    {
        var authorization = await cscClient.CredentialTokenAuthenticationAsync(config, code);
        var signed = await cscClient.SignHashesAsync(config, credentialId, hashes, authorization.AccessToken);
        return hashes.Select((hash, i) => new CscSignedHashDto { SignedHash = hash, Signature = signed.Signatures[i] }).ToList();
    }
}
