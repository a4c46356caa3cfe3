/*
 * Exposes HTTP endpoints under api/csc that drive remote signing through a CSC provider. Each
 * action uses its provider route value to pick a CscServiceConfig from the bound CscConfig and
 * hands the request to CscService, so the controller holds no signing logic itself. Signing takes
 * two calls, a start action followed by a matching completion action. This pairing covers single
 * documents, public key links, terms of use, fast-signature batches and stored signature batches.
 * Anonymous routes cover the provider callback, ticket-based credential lookup and key-based
 * signing, and completion steps also forward the caller's remote IP address.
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
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Text.Json;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/csc")]
    public class CscController : BusinessController
    {
        /// <summary>
        /// Used only to load the stored batch that CompleteCscSignatureBatch finishes.
        /// </summary>
        private readonly DocumentBatchRepository batchRepository;
        private readonly CscService cscService;
        private readonly CscClientService cscClientService;
        private readonly IOptions<CscConfig> cscConfig;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly ModelConverter modelConverter;
        private readonly ExceptionBuilder exception;
        private readonly DocumentService documentService;

        /// <summary>
        /// All dependencies arrive through dependency injection, and the base BusinessController
        /// receives the shared BusinessService.
        /// </summary>
        public CscController(BusinessService businessService, DocumentBatchRepository batchRepository, CscService cscService, CscClientService cscClientService, IOptions<CscConfig> cscConfig, IOptions<GeneralConfig> generalConfig, ModelConverter modelConverter, ExceptionBuilder exception, DocumentService documentService) : base(businessService)
        {
            this.documentService = documentService;
            this.batchRepository = batchRepository;
            this.cscService = cscService;
            this.cscClientService = cscClientService;
            this.cscConfig = cscConfig;
            this.generalConfig = generalConfig;
            this.modelConverter = modelConverter;
            this.exception = exception;
        }

        /// <summary>
        /// Anonymous endpoint that takes code, state and an optional error from the query string.
        /// It always answers with the content from CloudUtil.CloseWindowContentResult, whether or
        /// not anything was recorded.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("callback")]
        public ContentResult CscCallback(string code, string state, string error = null)
        {
            // When CSC is disabled or no state arrived, the state lookup and cookie writing are
            // skipped. Otherwise stateModel is dereferenced directly, so GetState must resolve the
            // given state for its CustomState to be read.
            if (cscConfig.Value.Enabled && !string.IsNullOrEmpty(state))
            {
                var stateModel = cscClientService.GetState(state);
                // Adiciona as informações do callback
                CloudUtil.SetCallbackCookies(Response, "csc", code, state, error, stateModel.CustomState);
            }

            return CloudUtil.CloseWindowContentResult();
        }

        [HttpGet("{provider}/users/{userId}/credentials")]
        public async Task<CscUserCredentialsResponse> GetCscUserCredentials(string provider, string userId)
        {
            // The provider route value indexes the configured Services collection, and every
            // action below selects its configuration the same way.
            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.GetUserCredentialsAsync(config, userId);
        }

        /// <summary>
        /// Same lookup as the authenticated route, but the caller supplies a ticket query value,
        /// which is passed to the service as an extra argument.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("{provider}/users/{userId}/credentials/public")]
        public async Task<CscUserCredentialsResponse> GetCscUserCredentialsPublic(string provider, string userId, [FromQuery] string ticket)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.GetUserCredentialsAsync(config, userId, ticket);
        }

        [HttpPost("{provider}/users/{userId}/certificates")]
        public async Task<CscUserCertificatesResponse> GetCscUserCertificates(string provider, string userId, CscUserCertificatesRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.GetUserCertificatesAsync(config, userId, request);
        }

        /// <summary>
        /// Anonymous counterpart of the route above, calling GetUserCertificatesAsync with the same
        /// arguments.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("{provider}/users/{userId}/certificates/public")]
        public async Task<CscUserCertificatesResponse> GetCscUserCertificatesPublic(string provider, string userId, CscUserCertificatesRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.GetUserCertificatesAsync(config, userId, request);
        }

        /// <summary>
        /// Start half of document signing; the client then calls the completion route below with
        /// the same provider and docId.
        /// </summary>
        [HttpPost("{provider}/documents/{docId}/signature")]
        public async Task<StartSignatureResponse> StartSignature(string provider, Guid docId, CscStartSignatureRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.StartSignatureAsync(config, request, docId);
        }

        [HttpPost("{provider}/documents/{docId}/signature/completion")]
        public async Task<CompleteSignatureResponse> CompleteSignature(string provider, Guid docId, CscCompleteSignatureRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            // Completion also receives RemoteIpAddress from the base controller, which the start
            // step does not.
            return await cscService.CompleteSignatureAsync(config, request, docId, RemoteIpAddress);
        }

        /// <summary>
        /// Anonymous signing addressed by an access key instead of a document id.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("{provider}/keys/{key}/signature")]
        public async Task<StartSignatureResponse> StartPublicSignature(string provider, string key, PublicCscStartSignatureRequest request)
        {
            // The incoming ticket is overwritten with the one ResolveGroupLinkTicketAsync returns
            // before the service call. This means StartPublicSignatureAsync sees the resolved
            // ticket, not the raw one sent by the client.
            request.Ticket = await documentService.ResolveGroupLinkTicketAsync(request.Ticket, request.UserId, request.FlowActionId, key, true);

            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.StartPublicSignatureAsync(config, request, key, RemoteIpAddress);
        }

        [AllowAnonymous]
        [HttpPost("{provider}/keys/{key}/signature/completion")]
        public async Task<CompleteSignatureResponse> CompletePublicSignature(string provider, string key, CscCompleteSignatureRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.CompletePublicSignatureAsync(config, request, key, RemoteIpAddress);
        }

        /// <summary>
        /// Terms-of-use signing follows the same start and complete pair but names no document or
        /// key.
        /// </summary>
        [HttpPost("{provider}/terms-of-use/signature")]
        public async Task<StartSignatureResponse> StartTermsOfUseSignature(string provider, TermsOfUseStartCscSignatureRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.StartTermsOfUseSignatureAsync(config, request);
        }

        [HttpPost("{provider}/terms-of-use/signature/completion")]
        public async Task<CompleteSignatureResponse> CompleteTermsOfUseSignature(string provider, CscCompleteSignatureRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.CompleteTermsOfUseSignatureAsync(config, request, RemoteIpAddress);
        }

        [HttpPost("{provider}/fast-signature/batch")]
        public async Task<CscFastSignatureBatchStartResponse> StartFastSignatureBatch(string provider, CscFastSignatureBatchStartRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            // Both fast-signature batch actions pass the authenticated User principal to the
            // service rather than an IP address.
            return await cscService.StartFastSignatureBatchAsync(config, request, User);
        }

        [HttpPost("{provider}/fast-signature/batch/completion")]
        public async Task<CscFastSignatureBatchCompletionResponse> CompleteFastSignatureBatch(string provider, CscFastSignatureBatchCompletionRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            return await cscService.CompleteFastSignatureBatchAsync(config, request, User);
        }

        [HttpPost("{provider}/signatures/batch")]
        public async Task<DocumentBatchModel> CreateCscSignatureBatch(string provider, CscSignatureBatchCreationRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            // The provider name is passed as a string in addition to its config, and the returned
            // batch is converted to a DocumentBatchModel for the response.
            var batch = await cscService.CreateSignatureBatchAsync(config, request, provider);
            return modelConverter.ToModel(batch);
        }

        [HttpPost("{provider}/signatures/batch/{id}")]
        public async Task<DocumentBatchModel> CompleteCscSignatureBatch(Guid id, string provider, CscSignatureBatchCompletionRequest request)
        {
            CscServiceConfig config = cscConfig.Value.Services[provider];
            // The batch is loaded by id, and that same object is handed to
            // CompleteSignatureBatchAsync and then converted. The response therefore reflects the
            // batch's state after completion.
            var batch = await batchRepository.GetMySignatureBatchAsync(id);
            await cscService.CompleteSignatureBatchAsync(config, batch, request, RemoteIpAddress);
            return modelConverter.ToModel(batch);
        }
    }
}
