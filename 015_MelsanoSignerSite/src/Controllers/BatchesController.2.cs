/*
 * Exposes the api/batches endpoints that create, run, inspect and cancel document batches of two
 * kinds: signature batches and electronic-signature batches. Each action is a thin relay. It
 * either hands the request straight to DocumentBatchService, or first loads a batch through
 * DocumentBatchRepository and then passes that entity to the service. Batch entities are turned
 * into DocumentBatchModel responses by ModelConverter, and no state is kept between requests
 * beyond the three injected collaborators. Actions marked [AllowAnonymous] run without an
 * authenticated user; the rest stay under whatever authorization applies to the controller.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Controllers
{
    /// <summary>
    /// With [ApiController], complex parameters that have no source attribute (request on the
    /// create, start, ongoing-documents and public actions) are bound from the request body, and
    /// invalid model state gets an automatic 400 response before the action body runs.
    /// </summary>
    [ApiController]
    [Route("api/batches")]
    public class BatchesController : BusinessController
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards; BusinessService is handed to the
        /// base class instead of being kept here.
        /// </summary>
        private ModelConverter modelConverter;
        private DocumentBatchService batchService;
        private DocumentBatchRepository batchRepository;
        public BatchesController(BusinessService businessService, ModelConverter modelConverter,
                                 DocumentBatchService batchService, DocumentBatchRepository batchRepository)
            : base(businessService)
        {
            this.modelConverter = modelConverter;
            this.batchService = batchService;
            this.batchRepository = batchRepository;
        }

        [HttpPost("signatures")]
        public async Task<DocumentBatchModel> CreateSignatureBatch([FromBody]CreateSignatureBatchRequest request)
        {
            SignatureBatch batch = await batchService.CreateSignatureBatchAsync(request);
            // The explicit cast makes the call bind to the ToModel overload that accepts
            // DocumentBatch.
            return modelConverter.ToModel((DocumentBatch)batch);
        }

        [HttpPost("electronic-signatures")]
        public async Task<DocumentBatchModel> CreateElectronicSignatureBatch([FromBody] CreateElectronicSignatureBatchRequest request)
        {
            ElectronicSignatureBatch batch = await batchService.CreateElectronicSignatureBatchAsync(request);
            return modelConverter.ToModel(batch);
        }

        [AllowAnonymous]
        [HttpPut("electronic-signatures/{id:guid}")]
        public async Task<DocumentBatchModel> StartElectronicSignatureBatchAsync(BatchElectronicSignatureRequest request, System.Guid id)
        {
            // RemoteIpAddress is an inherited member that carries the caller's address into the
            // service together with the batch id and body.
            ElectronicSignatureBatch batch = await batchService.StartElectronicSignatureBatchAsync(id, RemoteIpAddress, request);
            return modelConverter.ToModel(batch);
        }

        [AllowAnonymous]
        [HttpPost("electronic-signatures/{id}/authentication-code")]
        public async Task<SendAuthenticationCodeResponse> SendElectronicSignatureAuthenticationCodeAsync(
            [FromRoute] System.Guid id, [FromBody] BaseSendAuthenticationCodeRequest request)
        {
            // Resend and RecipientType are forwarded from the body unchanged; the SMS route below
            // is the variant that pins the recipient.
            SendAuthenticationCodeResponse response = await batchService.SendElectronicSignatureBatchAuthenticationCodeAsync(id, request.Resend, request.RecipientType);

            return response;
        }

        [AllowAnonymous]
        [HttpPost("electronic-signatures/{id}/sms-authentication-code")]
        public Task<SendAuthenticationCodeResponse> SendElectronicSignatureSmsAuthenticationCode(
            [FromRoute] System.Guid id, [FromBody] BaseSendAuthenticationCodeRequest request)
        {
            // Overwrites any client-supplied RecipientType before delegating, so this route always
            // asks for a code for RecipientType.Principal whatever the body says.
            request.RecipientType = RecipientType.Principal;
            return SendElectronicSignatureAuthenticationCodeAsync(id, request);
        }

        [AllowAnonymous]
        [HttpPost("electronic-signatures/{id}/pix-authentication")]
        public async Task<ElectronicSignaturePixAuthenticationResponse> GenerateElectronicSignaturePixAuthenticationAsync(
            [FromRoute] System.Guid id)
        {
            ElectronicSignaturePixAuthenticationResponse response = await batchService.GenerateElectronicSignatureBatchPixAuthenticationAsync(id);

            return response;
        }

        [AllowAnonymous]
        [HttpPost("electronic-signatures/{id}/bio-session")]
        public async Task<ElectronicSignatureStartBioSessionResponse> GenerateElectronicSignatureBioSessionAsync(
            [FromRoute] System.Guid id, [FromBody] BatchElectronicSignatureStartBioSessionRequest request)
        {
            ElectronicSignatureStartBioSessionResponse response = await batchService.GenerateElectronicSignatureBatchBioSessionAsync(id, request);

            return response;
        }

        [AllowAnonymous]
        [HttpGet("electronic-signatures/{id}/results")]
        public async Task<BatchStepResult<BatchItemResultModel>> GetElectronicSignatureBatchResults(
            [FromRoute] System.Guid id)
        {
            // The batch is loaded first and the service then receives the entity rather than the
            // id.
            ElectronicSignatureBatch batch = await batchRepository.GetMyElectronicSignatureBatchAsync(id);
            BatchStepResult<BatchItemResultModel> result = await batchService.GetElectronicSignatureBatchResultsAsync(batch);

            return result;
        }

        [HttpGet]
        public async Task<PaginatedSearchResponse<DocumentBatchModel>> GetDocumentBatches([FromQuery] PaginatedSearchParams searchParams)
        {
            // The repository already returns DocumentBatchModel pages, so no ModelConverter step
            // is needed here, unlike the list on the "ongoing" route.
            PaginatedSearchResponse<DocumentBatchModel> paginatedBatchModels = await batchRepository.GetBatchesPaginatedAsync(searchParams);
            return paginatedBatchModels;
        }

        [HttpGet("signatures/{id}/arguments")]
        public async Task<SignatureBatchArgumentsModel> GetSignatureBatchArgumentsAsync([FromRoute]System.Guid id)
        {

            SignatureBatch batch = await batchRepository.GetMySignatureBatchAsync(id);
            // This call and the one in the electronic-signature variant bind to different
            // GetArgumentsModelAsync overloads, chosen by the static batch type returned from the
            // repository.
            SignatureBatchArgumentsModel argumentsModel = await batchService.GetArgumentsModelAsync(batch);

            return argumentsModel;
        }

        [HttpGet("electronic-signatures/{id}/arguments")]
        public async Task<ElectronicSignatureBatchArgumentsModel> GetElectronicSignatureBatchArgumentsAsync([FromRoute] System.Guid id)
        {

            ElectronicSignatureBatch batch = await batchRepository.GetMyElectronicSignatureBatchAsync(id);
            ElectronicSignatureBatchArgumentsModel argumentsModel = await batchService.GetArgumentsModelAsync(batch);

            return argumentsModel;
        }

        [HttpGet("ongoing")]
        public async Task<System.Collections.Generic.List<DocumentBatchModel>> GetBatchesInProgress()
        {
            System.Collections.Generic.List<DocumentBatch> inProgressBatches = await batchRepository.GetOngoingBatchesAsync();
            // ConvertAll builds a new list in the same order, one model per ongoing batch; an
            // empty repository result yields an empty list.
            return inProgressBatches.ConvertAll(b => modelConverter.ToModel(b));
        }

        [HttpPost("ongoing-documents")]
        public async Task<System.Collections.Generic.List<BatchDocumentsModel>> GetDocumentsInProgress(BatchOnGoingDocumentsRequest request)
        {
            System.Collections.Generic.List<DocumentBatch> inProgressBatches = await batchRepository.GetOngoingBatchesAsync();
            // Every ongoing batch is passed together with the request's DocumentIds, and the
            // service builds the per-batch document list from both.
            return await batchService.GetSignatureBatchesDocumentsAsync(inProgressBatches, request.DocumentIds);
        }

        [AllowAnonymous]
        [HttpGet("{id}")]
        public async Task<DocumentBatchModel> GetBatchProgressAsync([FromRoute]System.Guid id)
        {
            // Uses GetBatchAsync rather than the GetMy... lookups used by the other id-based
            // actions.
            DocumentBatch batch = await batchRepository.GetBatchAsync(id);
            return modelConverter.ToModel(batch);
        }

        [AllowAnonymous]
        [HttpPost("signatures/{id}")]
        public async Task<DocumentBatchModel> CompleteBatchAsync([FromRoute]System.Guid id, [FromBody] CompleteBatchSignaturesRequest request)
        {
            SignatureBatch batch = await batchRepository.GetMySignatureBatchAsync(id);
            // The completion is started on the loaded instance, and the same object is then
            // converted, so the response shows its state after the service call.
            await batchService.StartSignatureCompletionAsync(batch, request);

            return modelConverter.ToModel((DocumentBatch)batch);
        }

        [AllowAnonymous]
        [HttpPut("signatures/{id}/canceled")]
        public async Task<DocumentBatchModel> CancelBatchAsync([FromRoute]System.Guid id)
        {
            // Loaded as a plain DocumentBatch, so this route accepts whatever batch the repository
            // returns for the id even though the path sits under signatures/.
            DocumentBatch batch = await batchRepository.GetMyBatchAsync(id);
            await batchService.CancelBatchAsync(batch);

            return modelConverter.ToModel(batch);
        }


        [AllowAnonymous]
        [HttpGet("signatures/{id}/prepared-documents")]
        public async Task<BatchStepResult<StartSignatureResponse>> GetToSignHashesAsync([FromRoute]System.Guid id)
        {
            SignatureBatch batch = await batchRepository.GetMySignatureBatchAsync(id);
            BatchStepResult<StartSignatureResponse> result = await batchService.GetBatchToSignHashesAsync(batch);

            return result;
        }

        [AllowAnonymous]
        [HttpGet("signatures/{id}/completed-documents")]
        public async Task<BatchStepResult<CompleteSignatureResponse>> GetCompletedDocumentsAsync([FromRoute]System.Guid id)
        {
            SignatureBatch batch = await batchRepository.GetMySignatureBatchAsync(id);
            // The true argument is passed as-is to GetBatchCompletedDocumentsAsync; the result is
            // returned without conversion.
            BatchStepResult<CompleteSignatureResponse> result = await batchService.GetBatchCompletedDocumentsAsync(batch, true);

            return result; ;
        }

        [HttpGet("documents")]
        public async Task<System.Collections.Generic.List<BatchDocumentList>> GetDocumentListFromParams([FromQuery] DocumentListParameters listParameters)
        {
            // Query-string values bind into DocumentListParameters, and the service does the whole
            // lookup.
            System.Collections.Generic.List<BatchDocumentList> batchDocumentList = await batchService.GetBatchDocumentsByParamsAsync(listParameters);

            return batchDocumentList;
        }

        [AllowAnonymous]
        [HttpPost("public/signatures")]
        public async Task<DocumentBatchModel> CreatePublicSignatureBatchAsync(CreatePublicSignatureBatchRequest request)
        {
            // Anonymous creation path: the body goes straight to the service with no batch loaded
            // beforehand, then it is converted like the authenticated create route.
            SignatureBatch batch = await batchService.CreatePublicSignatureBatchAsync(request);
            return modelConverter.ToModel((DocumentBatch)batch);
        }

        [AllowAnonymous]
        [HttpPost("public/electronic-signatures")]
        public async Task<DocumentBatchModel> CreatePublicElectronicSignatureBatchAsync(CreatePublicElectronicSignatureBatchRequest request)
        {
            ElectronicSignatureBatch batch = await batchService.CreatePublicElectronicSignatureBatchAsync(request);
            return modelConverter.ToModel(batch);
        }
    }
}
