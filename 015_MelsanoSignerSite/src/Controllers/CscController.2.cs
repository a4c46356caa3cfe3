/*
 * Exposes the CSC signing endpoints under api/csc by picking a per-provider service config and
 * handing the work to CscService. Every action except the callback reads its provider's entry from
 * CscConfig.Services using the provider route segment, then awaits one service call and returns
 * that result. Signing is split into a start call and a matching completion call, for single
 * documents, public keys, terms of use and batches. The AllowAnonymous actions work without a
 * signed-in user; the public key signing actions also pass the caller's remote IP address. The
 * callback only turns provider redirects into cookies and closes the browser window.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Csc;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// ApiController makes complex action parameters such as the request models bind from the request
/// body, and returns a 400 response on its own when model validation fails.
/// </summary>
[ApiController]
[Route("api/csc")]
public class CscController : BusinessController
{
    /// <summary>
    /// Used only when completing a signature batch, to load the batch by its id.
    /// </summary>
    private readonly DocumentBatchRepository batchRepository;
    private readonly CscService cscService;
    /// <summary>
    /// Used only by the callback, to resolve the state value back into the stored auth state.
    /// </summary>
    private readonly CscClientService cscClientService;
    /// <summary>
    /// Read on every call through Value; Services is indexed by the provider name taken from the
    /// route.
    /// </summary>
    private readonly IOptions<CscConfig> cscConfig;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly ModelConverter modelConverter;
    private readonly ExceptionBuilder exception;

    public CscController(BusinessService businessService,
        DocumentBatchRepository batchRepository,
        CscService cscService,
        CscClientService cscClientService,
        IOptions<CscConfig> cscConfig,
        IOptions<GeneralConfig> generalConfig,
        ModelConverter modelConverter,
        ExceptionBuilder exception) : base(businessService)
    {
        this.batchRepository = batchRepository;
        this.cscService = cscService;
        this.cscClientService = cscClientService;
        this.cscConfig = cscConfig;
        this.generalConfig = generalConfig;
        this.modelConverter = modelConverter;
        this.exception = exception;
    }

    /// <summary>
    /// Callback
    /// </summary>
    [AllowAnonymous]
    [HttpGet("callback")]
    public ContentResult CscCallback(string code, string state, string error = null)
    {
        // When CSC is disabled or the state is missing, no cookies are set, but the window still
        // closes below.
        if (cscConfig.Value.Enabled && !string.IsNullOrEmpty(state))
        {
            // Resolving the state gives back the CustomState saved when the flow began, so it can
            // travel with the code in the cookies.
            var authState = cscClientService.GetState(state);

            // Code, state, error and custom state are written as cookies under the csc name, which
            // passes the callback result back to the browser.
            CloudUtil.SetCallbackCookies(Response, "csc", code, state, error, authState.CustomState);
        }
        // Always returned, even when no cookies were set, so the callback window closes in every
        // case.
        return CloudUtil.CloseWindowContentResult();
    }
    
    /// <summary>
    /// Get certificate list from CSC provider
    /// </summary>
    /// <param name="userId">User id</param>
    [HttpGet("{provider}/users/{userId}/credentials")]
    public async Task<CscUserCredentialsResponse> GetCscUserCredentials(string provider, string userId)
    {
        // The provider value is used as the lookup key as given; this action does not check it.
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // A null ticket marks the authenticated path; the public variant below passes the query
        // ticket instead.
        var response = await cscService.GetUserCredentialsAsync(cscServiceConfig, userId, null);
        return response;
    }

    /// <summary>
    /// Get certificate list from CSC provider using ticket (without authentication)
    /// </summary>
    /// <param name="ticket">Signed user info ticket.</param>
    [AllowAnonymous]
    [HttpGet("{provider}/users/{userId}/credentials/public")]
    public async Task<CscUserCredentialsResponse> GetCscUserCredentialsPublic(string provider, string userId, [FromQuery] string ticket)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // The signed ticket from the query string stands in for a logged-in user, since this
        // action allows anonymous access.
        var response = await cscService.GetUserCredentialsAsync(cscServiceConfig, userId, ticket);
        return response;
    }
    
    /// <summary>
    /// Get certificate from CSC provider
    /// </summary>
    [HttpPost("{provider}/users/{userId}/certificates")]
    public async Task<CscUserCertificatesResponse> GetCscUserCertificates(string provider, string userId, CscUserCertificatesRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        var response = await cscService.GetUserCertificatesAsync(cscServiceConfig, userId, request);
        return response;
    }
    
    /// <summary>
    /// Get certificate from CSC provider
    /// </summary>
    [AllowAnonymous]
    [HttpPost("{provider}/users/{userId}/certificates/public")]
    public async Task<CscUserCertificatesResponse> GetCscUserCertificatesPublic(string provider, string userId, CscUserCertificatesRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];
        
        // Makes the same service call with the same arguments as the authenticated certificates
        // action; only the AllowAnonymous attribute differs.
        var response = await cscService.GetUserCertificatesAsync(cscServiceConfig, userId, request);
        return response;
    }

    /// <summary>
    /// Start CSC hash signature
    /// </summary>
    [HttpPost("{provider}/documents/{docId}/signature")]
    public async Task<StartSignatureResponse> StartSignature(string provider, Guid docId, CscStartSignatureRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // Begins signing for the document with this docId; the client must later call the
        // completion action with the same provider and docId.
        var response = await cscService.StartSignatureAsync(cscServiceConfig, request, docId);
        return response;
    }

    /// <summary>
    /// Complete signature
    /// </summary>
    [HttpPost("{provider}/documents/{docId}/signature/completion")]
    public async Task<CompleteSignatureResponse> CompleteSignature(string provider, Guid docId, CscCompleteSignatureRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // Finishes the signature started by StartSignature for the same document and returns the
        // service's result unchanged.
        var response = await cscService.CompleteSignatureAsync(cscServiceConfig, request, docId);

        return response;
    }

    /// <summary>
    /// [PUBLIC] Start public document signature
    /// Link access is enough to start
    /// </summary>
    [AllowAnonymous]
    [HttpPost("{provider}/keys/{key}/signature")]
    public async Task<StartSignatureResponse> StartPublicSignature(string provider, string key, PublicCscStartSignatureRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // Access is granted by the key in the route rather than by a user, and the remote IP
        // address goes to the service together with the key.
        var response = await cscService.StartPublicSignatureAsync(cscServiceConfig, request, key, RemoteIpAddress);
        return response;
    }

    /// <summary>
    /// [PUBLIC] Complete signature
    /// </summary>
    [AllowAnonymous]
    [HttpPost("{provider}/keys/{key}/signature/completion")]
    public async Task<CompleteSignatureResponse> CompletePublicSignature(string provider, string key, CscCompleteSignatureRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // Completes the public signature for the same key as the start call, again passing the
        // caller's remote IP address.
        var response = await cscService.CompletePublicSignatureAsync(cscServiceConfig, request, key, RemoteIpAddress);

        return response;
    }

    /// <summary>
    /// Start terms of use signature creation
    /// </summary>
    [HttpPost("{provider}/terms-of-use/signature")]
    public async Task<StartSignatureResponse> StartTermsOfUseSignature(string provider, TermsOfUseStartCscSignatureRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // Terms of use signing needs no document id; the start call passes only the config and the
        // request.
        var response = await cscService.StartTermsOfUseSignatureAsync(cscServiceConfig, request);

        return response;
    }

    /// <summary>
    /// Complete terms of use signature creation
    /// </summary>
    [HttpPost("{provider}/terms-of-use/signature/completion")]
    public async Task<CompleteSignatureResponse> CompleteTermsOfUseSignature(string provider, CscCompleteSignatureRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // Only the completion step of the terms of use flow passes the remote IP address.
        var response = await cscService.CompleteTermsOfUseSignatureAsync(cscServiceConfig, request, RemoteIpAddress);

        return response;
    }
    
    /// <summary>
    /// Start fast batch signature in CSC provider
    /// </summary>
    [HttpPost("{provider}/fast-signature/batch")]
    public async Task<CscFastSignatureBatchStartResponse> StartFastSignatureBatch(string provider, CscFastSignatureBatchStartRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // The authenticated User principal is passed so the service can act for the current
        // caller.
        var response = await cscService.StartFastSignatureBatchAsync(cscServiceConfig, request, User);

        return response;
    }

    /// <summary>
    /// Complete fast batch signature in CSC provider
    /// </summary>
    [HttpPost("{provider}/fast-signature/batch/completion")]
    public async Task<CscFastSignatureBatchCompletionResponse> CompleteFastSignatureBatch(string provider, CscFastSignatureBatchCompletionRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // The same User is passed again, so completion runs for the caller who started the batch.
        var response = await cscService.CompleteFastSignatureBatchAsync(cscServiceConfig, request, User);

        return response;
    }

    /// <summary>
    /// [PRIVATE] Create a new signature batch using CSC providers.
    /// Later requires batch completion call.
    /// </summary>
    [HttpPost("{provider}/signatures/batch")]
    public async Task<DocumentBatchModel> CreateCscSignatureBatch(string provider, CscSignatureBatchCreationRequest request)
    {
        var cscServiceConfig = cscConfig.Value.Services[provider];

        // The provider name is passed as well as its config, together with the request.
        var batch = await cscService.CreateSignatureBatchAsync(cscServiceConfig, request, provider);

        // The service returns a batch entity, which is turned into a DocumentBatchModel before it
        // is sent to the client.
        return modelConverter.ToModel(batch);
    }

    /// <summary>
    /// [PRIVATE] Completes the process to create a signature batch using CSC providers.
    /// </summary>
    [HttpPost("{provider}/signatures/batch/{id}")]
    public async Task<DocumentBatchModel> CompleteCscSignatureBatch(Guid id, string provider, CscSignatureBatchCompletionRequest request)
    {
        var config = cscConfig.Value.Services[provider];

        // The batch is loaded by the route id before the service call; the service receives this
        // entity, not the id.
        var batch = await batchRepository.GetMySignatureBatchAsync(id);

        await cscService.CompleteSignatureBatchAsync(config, batch, request);

        // The same batch instance given to completion is converted here, so the model is built
        // only after completion has finished.
        return modelConverter.ToModel(batch);
    }
}
