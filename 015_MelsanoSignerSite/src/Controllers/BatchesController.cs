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
using Microsoft.Extensions.Localization;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Manages batch operations for documents, including signature, document uploads, restoration, finalization, 
/// and listing document batches.
/// </summary>
[ApiController]
[Route("api/batches")]
public class BatchesController : BusinessController
{
	private readonly ModelConverter modelConverter;
	private readonly DocumentBatchRepository batchRepository;
	private readonly DocumentBatchService batchService;
	private readonly DocumentService documentService;

	/// <summary>
	/// Initializes a new instance of the <see cref="BatchesController"/> class with the specified services and
	/// repository dependencies.
	/// </summary>
	/// <param name="businessService">Provides access to business operations and logic.</param>
	/// <param name="modelConverter">Converts data between domain models and API models.</param>
	/// <param name="batchService">Manages document batch operations and processing.</param>
	/// <param name="batchRepository">Handles data access for document batches.</param>
	public BatchesController(
		BusinessService businessService,
		ModelConverter modelConverter,
		DocumentBatchService batchService,
		DocumentBatchRepository batchRepository,
		DocumentService documentService) : base(businessService)
	{
		this.modelConverter = modelConverter;
		this.batchService = batchService;
		this.batchRepository = batchRepository;
		this.documentService = documentService;
	}

	/// <summary>
	/// Creates a new signature batch from the specified request.
	/// </summary>
	/// <param name="request">An object containing the details required to create the signature batch, including the documents and 
	/// signature information.</param>
	/// <returns>A task that represents the asynchronous operation. The task result contains a model describing the created signature
	/// batch.</returns>
	[HttpPost("signatures")]
	public async Task<DocumentBatchModel> CreateSignatureBatch([FromBody] CreateSignatureBatchRequest request)
	{
		var batch = await this.batchService.CreateSignatureBatchAsync(request);
		// The cast selects the DocumentBatch overload of ToModel, because the service's return
		// value does not have that static type.
		return this.modelConverter.ToModel((DocumentBatch)batch);
	}

	/// <summary>
	/// Creates a new electronic signature batch based on the specified request.
	/// </summary>
	/// <param name="request">The details of the electronic signature batch to create, including user and document information.</param>
	/// <returns>A task representing the asynchronous operation. The task result contains a model describing the created
	/// electronic signature batch.</returns>
	[HttpPost("electronic-signatures")]
	public async Task<DocumentBatchModel> CreateElectronicSignatureBatch([FromBody] CreateElectronicSignatureBatchRequest request)
	{
		var batch = await this.batchService.CreateElectronicSignatureBatchAsync(request, false);
		// No ticket is passed for batches created by an authenticated caller. The public creation
		// path below passes its resolved ticket instead.
		return await this.batchService.GetElectronicSignatureBatchModelAsync(batch, null);
	}

	/// <summary>
	/// Anonymous and rate-limited per caller IP. The remote address is passed to the service
	/// together with the request.
	/// </summary>
	[AllowAnonymous]
	[HttpPut("electronic-signatures/{id:guid}")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<DocumentBatchModel> StartElectronicSignatureBatchAsync(BatchElectronicSignatureRequest request, Guid id)
	{
		var batch = await this.batchService.StartElectronicSignatureBatchAsync(id, base.RemoteIpAddress, request);
		return this.modelConverter.ToModel(batch);
	}

	[AllowAnonymous]
	[HttpPost("electronic-signatures/{id}/authentication-code")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<SendAuthenticationCodeResponse> SendElectronicSignatureAuthenticationCodeAsync([FromRoute] Guid id, [FromBody] BaseSendAuthenticationCodeRequest request)
	{
		return await this.batchService.SendElectronicSignatureBatchAuthenticationCodeAsync(id, request.Resend, request.RecipientType);
	}

	[AllowAnonymous]
	[HttpPost("electronic-signatures/{id}/sms-authentication-code")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public Task<SendAuthenticationCodeResponse> SendElectronicSignatureSmsAuthenticationCode([FromRoute] Guid id, [FromBody] BaseSendAuthenticationCodeRequest request)
	{
		// Overwrites any recipient type sent by the client, so this route always targets the phone
		// recipient. The rest of the flow is shared with the general authentication-code action.
		request.RecipientType = RecipientType.Phone;
		return this.SendElectronicSignatureAuthenticationCodeAsync(id, request);
	}

	[AllowAnonymous]
	[HttpPost("electronic-signatures/{id}/pix-authentication")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<ElectronicSignaturePixAuthenticationResponse> GenerateElectronicSignaturePixAuthenticationAsync([FromRoute] Guid id)
	{
		return await this.batchService.GenerateElectronicSignatureBatchPixAuthenticationAsync(id);
	}

	[AllowAnonymous]
	[HttpPost("electronic-signatures/{id}/bio-session")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<ElectronicSignatureStartBioSessionResponse> GenerateElectronicSignatureBioSessionAsync([FromRoute] Guid id, [FromBody] BatchElectronicSignatureStartBioSessionRequest request)
	{
		return await this.batchService.GenerateElectronicSignatureBatchBioSessionAsync(id, request);
	}

	[AllowAnonymous]
	[HttpPost("electronic-signatures/{id}/biometric-consent")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task RegisterElectronicSignatureBiometricConsentAsync([FromRoute] Guid id, [FromBody] BiometricConsentRegistrationRequest request)
	{
		// The caller's remote IP is handed to the service together with the consent data.
		await this.batchService.RegisterElectronicSignatureBatchBiometricConsentAsync(id, request, base.RemoteIpAddress);
	}

	[AllowAnonymous]
	[HttpGet("electronic-signatures/{id}/results")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<BatchStepResult<BatchItemResultModel>> GetElectronicSignatureBatchResults([FromRoute] Guid id)
	{
		// Anonymous routes load the batch by id alone. The authenticated routes below use the
		// GetMy lookups instead.
		var batch = await this.batchRepository.GetElectronicSignatureBatchAsync(id);
		return await this.batchService.GetElectronicSignatureBatchResultsAsync(batch);
	}

	[HttpGet("restorations/{id}/results")]
	public async Task<BatchStepResult<DocumentRestorationResultModel>> GetRestorationBatchResults([FromRoute] Guid id)
	{
		// Authenticated route, so it uses the GetMy lookup rather than the plain id lookup used by
		// the anonymous results route.
		var batch = await this.batchRepository.GetMyRestorationBatchAsync(id);
		return await this.batchService.GetRestorationBatchResultsAsync(batch);
	}

	[HttpGet]
	public async Task<PaginatedSearchResponse<DocumentBatchModel>> GetDocumentBatches([FromQuery] PaginatedSearchParams searchParams)
	{
		return await this.batchRepository.GetBatchesPaginatedAsync(searchParams);
	}

	[HttpGet("signatures/{id}/arguments")]
	public async Task<SignatureBatchArgumentsModel> GetSignatureBatchArgumentsAsync([FromRoute] Guid id)
	{
		var batch = await this.batchRepository.GetMySignatureBatchAsync(id);
		return await this.batchService.GetArgumentsModelAsync(batch);
	}

	[HttpGet("electronic-signatures/{id}/arguments")]
	public async Task<ElectronicSignatureBatchArgumentsModel> GetElectronicSignatureBatchArgumentsAsync([FromRoute] Guid id)
	{
		var batch = await this.batchRepository.GetMyElectronicSignatureBatchAsync(id);
		return await this.batchService.GetArgumentsModelAsync(batch);
	}

	[HttpGet("ongoing")]
	public async Task<List<DocumentBatchModel>> GetBatchesInProgress()
	{
		var batches = await this.batchRepository.GetOngoingBatchesAsync();
		// Each batch is converted one by one. No ongoing batches yields an empty list, not null.
		return batches.ConvertAll(b => this.modelConverter.ToModel(b));
	}

	/// <summary>
	/// POST, so the list of document ids travels in the request body.
	/// </summary>
	[HttpPost("ongoing-documents")]
	public async Task<List<BatchDocumentsModel>> GetDocumentsInProgress(BatchOnGoingDocumentsRequest request)
	{
		var ongoingBatches = await this.batchRepository.GetOngoingBatchesAsync();
		// The service filters the ongoing batches by the requested document ids.
		return await this.batchService.GetSignatureBatchesDocumentsAsync(ongoingBatches, request.DocumentIds);
	}

	[AllowAnonymous]
	[HttpGet("{id}")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<DocumentBatchModel> GetBatchProgressAsync([FromRoute] Guid id)
	{
		// Anonymous progress lookup keyed only by the batch id, rate-limited per IP.
		var batch = await this.batchRepository.GetBatchAsync(id);
		return this.modelConverter.ToModel(batch);
	}

	/// <summary>
	/// Completes a batch of signatures based on the specified identifier and request data.
	/// </summary>
	/// <remarks>
	/// This method is accessible without authentication and processes the signature completion request
	/// asynchronously. Callers can use this endpoint to finalize batch signature operations and retrieve the updated
	/// batch status.
	/// </remarks>
	/// <param name="id">The unique identifier of the signature batch to complete.</param>
	/// <param name="request">The request containing the details required to complete the batch signature process.</param>
	/// <returns>A task that represents the asynchronous operation. The task result contains the updated model of the signature
	/// batch after completion.</returns>
	[AllowAnonymous]
	[HttpPost("signatures/{id}")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<DocumentBatchModel> CompleteBatchAsync([FromRoute] Guid id, [FromBody] CompleteBatchSignaturesRequest request)
	{
		var batch = await this.batchRepository.GetSignatureBatchAsync(id);
		// The model below is built from the same batch instance passed here. It therefore shows
		// whatever state the service left on that instance when this call returned.
		await this.batchService.StartSignatureCompletionAsync(batch, request, this.RemoteIpAddress);
		return this.modelConverter.ToModel(batch);
	}

	/// <summary>
	/// Cancels the specified signature batch and returns its updated model.
	/// </summary>
	/// <param name="id">The unique identifier of the signature batch to cancel.</param>
	/// <returns>A task representing the asynchronous operation. The task result contains the updated model of the canceled
	/// signature batch.</returns>
	[AllowAnonymous]
	[HttpPut("signatures/{id}/canceled")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<DocumentBatchModel> CancelBatchAsync([FromRoute] Guid id)
	{
		// Loads through the general batch lookup rather than the signature-specific one, although
		// the route sits under signatures.
		var batch = await this.batchRepository.GetBatchAsync(id);
		await this.batchService.CancelBatchAsync(batch);
		return this.modelConverter.ToModel(batch);
	}

	[AllowAnonymous]
	[HttpGet("signatures/{id}/prepared-documents")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<BatchStepResult<StartSignatureResponse>> GetToSignHashesAsync([FromRoute] Guid id)
	{
		var batch = await this.batchRepository.GetSignatureBatchAsync(id);
		return await this.batchService.GetBatchToSignHashesAsync(batch);
	}

	[AllowAnonymous]
	[HttpGet("signatures/{id}/completed-documents")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<BatchStepResult<CompleteSignatureResponse>> GetCompletedDocumentsAsync([FromRoute] Guid id)
	{
		var batch = await this.batchRepository.GetSignatureBatchAsync(id);
		return await this.batchService.GetBatchCompletedDocumentsAsync(batch, true);
	}

	[HttpGet("documents")]
	public async Task<List<BatchDocumentList>> GetDocumentListFromParams([FromQuery] DocumentListParameters listParameters)
	{
		return await this.batchService.GetBatchDocumentsByParamsAsync(listParameters);
	}

	[AllowAnonymous]
	[HttpPost("public/signatures")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<DocumentBatchModel> CreatePublicSignatureBatchAsync(CreatePublicSignatureBatchRequest request)
	{
		// The incoming ticket is replaced by the resolved one, with generation forced, before the
		// batch is created. Creation and any later use therefore see only the resolved ticket.
		request.Ticket = await this.documentService.ResolveGroupLinkBatchTicketAsync(request.Ticket, request.UserId, forceGenerate: true);

		var batch = await this.batchService.CreatePublicSignatureBatchAsync(request);
		return this.modelConverter.ToModel(batch);
	}

	[AllowAnonymous]
	[HttpPost("public/electronic-signatures")]
	[Microsoft.AspNetCore.RateLimiting.EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<DocumentBatchModel> CreatePublicElectronicSignatureBatchAsync(CreatePublicElectronicSignatureBatchRequest request)
	{
		request.Ticket = await this.documentService.ResolveGroupLinkBatchTicketAsync(request.Ticket, request.UserId);
		var batch = await this.batchService.CreatePublicElectronicSignatureBatchAsync(request);

		// Unlike the authenticated creation, the resolved ticket is passed along when building the
		// model.
		return await this.batchService.GetElectronicSignatureBatchModelAsync(batch, request.Ticket);
	}
}
