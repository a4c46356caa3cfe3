/*
 * Serves the document REST API under api/documents, plus a few routes that use absolute templates
 * to sit outside that prefix. Most authenticated actions follow one order. First a repository
 * loads the document, file or attachment. Then authService awaits a permission check on that
 * entity for the current User. Only then does the action call DocumentService or a narrower
 * service. Anonymous actions take a document key, a ticket or both, and pass RemoteIpAddress down
 * instead of checking permissions here. Downloads take two requests: one action issues a ticket
 * whose Location the client follows, and an AuthorizeByAccessTicket action streams the bytes
 * through getFileOrPreviewAsync or getAttachmentOrPreviewAsync. Restorations are queued as
 * background jobs and are not run inside the request.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Pki;
using Melsano.RestClient;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Approval;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Refusal;
using Melsano.Signer.Api.Scan;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.SwaggerExamples;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using Swashbuckle.AspNetCore.Filters;
using DocumentedApiAttribute = Melsano.Signer.Site.Classes.DocumentedApiAttribute;
using UploadModel = Melsano.Signer.Api.UploadModel;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// ApiController binds complex parameters from the request body and answers 400 on invalid model
/// state before any action runs, so the request objects below arrive already checked against their
/// annotations.
/// </summary>
[ApiController]
[Route("api/documents")]
public class DocumentsController : BusinessController
{
	private readonly ModelConverter mc;
	private readonly IAuthorizationService authService;
	private readonly DocumentRepository documentRepository;
	private readonly DocumentUserRepository documentUserRepository;
	private readonly AttachmentRepository attachmentRepository;
	private readonly AttachmentService attachmentService;
	private readonly DocumentService documentService;
	private readonly DocumentBatchService documentBatchService;
	private readonly DocumentFileRepository documentFileRepository;
	private readonly ElectronicSignatureAuthenticationService electronicSignatureAuthenticationService;
	private readonly ApproverService approverService;
	private readonly DocumentMarkService documentMarkService;
	private readonly ScanService scanService;
	private readonly DocumentGenerationRepository documentGenerationRepository;
	private readonly BlobStorage blobStorage;
	private readonly FlowActionService flowActionService;
	/// <summary>
	/// Same type as the businessService passed to the base constructor. This stored copy supplies
	/// CurrentAgent for the restore actions.
	/// </summary>
	private readonly BusinessService business;
	/// <summary>
	/// Builds the API errors thrown when a document's envelope state is wrong, when a file belongs
	/// to another document, and when a meeting is missing.
	/// </summary>
	private readonly ExceptionBuilder exception;
	private readonly MeetingService meetingService;
	private readonly IUploadService uploadService;
	private readonly TemplateRepository templateRepository;
	/// <summary>
	/// Queues the restore jobs. Those endpoints return the value Enqueue gives back and do not wait
	/// for the work.
	/// </summary>
	private readonly IJobScheduler jobScheduler;

	public DocumentsController(BusinessService businessService, DocumentRepository documentRepository,
		DocumentUserRepository documentUserRepository, AttachmentRepository attachmentRepository,
		AttachmentService attachmentService, DocumentService documentService,
		DocumentBatchService documentBatchService, ModelConverter mc, IAuthorizationService authService,
		DocumentFileRepository documentFileRepository,
		ElectronicSignatureAuthenticationService electronicSignatureAuthenticationService,
		ApproverService approverService, DocumentMarkService documentMarkService,
		ScanService scanService,
		DocumentGenerationRepository documentGenerationRepository, BlobStorage blobStorage,
		FlowActionService flowActionService,
		BusinessService business, ExceptionBuilder exception, MeetingService meetingService, IUploadService uploadService, TemplateRepository templateRepository, IJobScheduler jobScheduler)
		: base(businessService)
	{
		this.mc = mc;
		this.authService = authService;
		this.documentRepository = documentRepository;
		this.documentUserRepository = documentUserRepository;
		this.attachmentRepository = attachmentRepository;
		this.attachmentService = attachmentService;
		this.documentService = documentService;
		this.documentBatchService = documentBatchService;
		this.documentFileRepository = documentFileRepository;
		this.electronicSignatureAuthenticationService = electronicSignatureAuthenticationService;
		this.approverService = approverService;
		this.documentMarkService = documentMarkService;
		this.scanService = scanService;
		this.documentGenerationRepository = documentGenerationRepository;
		this.blobStorage = blobStorage;
		this.flowActionService = flowActionService;
		this.business = business;
		this.exception = exception;
		this.meetingService = meetingService;
		this.uploadService = uploadService;
		this.templateRepository = templateRepository;
		this.jobScheduler = jobScheduler;
	}

	/// <summary>
	/// The lookup and access rules for the single-document view live in GetDocumentModelByIdAsync,
	/// which receives the caller's principal. No repository load or permission check is made in
	/// this action.
	/// </summary>
	[DocumentedApi]
	[HttpGet("{id}")]
	public async Task<DocumentModel> Get(Guid id)
	{
		return await documentService.GetDocumentModelByIdAsync(id, User);
	}

	/// <summary>
	/// Loads the entity first and passes it to GetImportDataModelAsync together with User. No
	/// permission is requested in the controller before that call.
	/// </summary>
	[HttpGet("{id}/import-data")]
	public async Task<DocumentImportDataModel> GetImportData(Guid id)
	{
		var document = await documentRepository.SelectByIdAsync(id);
		var importDataModel = await documentService.GetImportDataModelAsync(document, User);

		return importDataModel;
	}

	/// <summary>
	/// Requires SendApproval on the document, then asks flowActionService for a public URL. The
	/// embed URL is derived from that same string, so both fields always describe one action.
	/// </summary>
	[DocumentedApi]
	[HttpPost("{id}/action-url")]
	public async Task<ActionUrlResponse> GetActionUrl(Guid id, ActionUrlRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.SendApproval);
		var url = await flowActionService.GetPublicActionUrlAsync(doc, request);

		return new ActionUrlResponse { Url = url, EmbedUrl = flowActionService.GetEmbeddedActionUrl(url) };
	}

	/// <summary>
	/// Guarded by EditSigningFlow, the permission used for flow editing, rather than the
	/// SendApproval that protects per-action URLs.
	/// </summary>
	[DocumentedApi]
	[HttpPost("{id}/centralized-link")]
	public async Task<CentralizedLinkResponse> GetCentralizedLink(Guid id, CentralizedLinkRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.EditSigningFlow);

		var response = new CentralizedLinkResponse
		{
			Url = await flowActionService.GetCentralizedLinkAsync(doc, request)
		};

		return response;
	}

	/// <summary>
	/// acceptFootnoteVisualRepresentation comes from the query string, not the body, and is false
	/// when absent. It reaches EditFlowAsync unchanged, after the EditSigningFlow check has been
	/// awaited.
	/// </summary>
	[DocumentedApi]
	[HttpPost("{id}/flow")]
	public async Task<DocumentFlowEditResponse> EditFlow(Guid id, DocumentFlowEditRequest request,
		[FromQuery] bool acceptFootnoteVisualRepresentation = false)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.EditSigningFlow);

		return await documentService.EditFlowAsync(doc, request, acceptFootnoteVisualRepresentation);
	}

	/// <summary>
	/// Signer positioning and notified emails share the flow's EditSigningFlow permission. The
	/// check is awaited before the update call, so the update starts only after authorization has
	/// returned.
	/// </summary>
	[DocumentedApi]
	[HttpPut("{id}/signer-positioning")]
	public async Task UpdateSignerPositioningSettings(Guid id, DocumentSignerPositioningSettingsModel request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.EditSigningFlow);

		await documentService.UpdateSignerPositioningSettingsAsync(doc, request);
	}

	[DocumentedApi]
	[HttpPut("{id}/notified-emails")]
	public async Task EditNotifiedEmails(Guid id, DocumentNotifiedEmailsEditRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.EditSigningFlow);

		await documentService.EditNotifiedEmailsAsync(doc, request);
	}

	/// <summary>
	/// The search filters bind from the query string. User goes to ListAsync, which does the
	/// scoping by user.
	/// </summary>
	[HttpGet]
	[DocumentedApi]
	public async Task<PaginatedSearchResponse<DocumentListModel>> List([FromQuery] DocumentListParameters searchParams)
	{
		return await documentService.ListAsync(searchParams, User);
	}

	/// <summary>
	/// The repository query is keyed by the agent id from BusinessService.UserAgent(). The
	/// ClaimsPrincipal User is passed as well, as a separate argument.
	/// </summary>
	[HttpGet("recent")]
	public async Task<PaginatedSearchResponse<DocumentListModel>> GetUserRecentDocuments(
		[FromQuery] PaginatedSearchParams searchParams)
	{
		var user = BusinessService.UserAgent();
		return await documentUserRepository.SelectRecentPaginatedByUserAsync(user.Id, searchParams, User);
	}

	/// <summary>
	/// n comes from the query and defaults to 10. The repository returns a tuple. Each entry in
	/// documents is converted with the caller's id. Total is copied from the tuple's total field,
	/// not computed from the length of the converted list.
	/// </summary>
	[HttpGet("recent/pending")]
	public async Task<DocumentRecentResponse> GetUserRecentPendingDocuments(
		[FromQuery] DocumentRecentPendingParameters searchParams, int n = 10)
	{
		var user = BusinessService.UserAgent();
		var models = await documentUserRepository.SelectRecentPendingByUserAsync(user.Id, searchParams, n);

		return new DocumentRecentResponse
		{
			Documents = models.documents.ConvertAll(du => mc.ToModel(du, user.Id)),
			Total = models.total
		};
	}

	/// <summary>
	/// Returns the repository's count model directly, with no conversion.
	/// </summary>
	[HttpGet("recent/pending/count")]
	public async Task<DocumentRecentCountResponse> CountRecentPendingDocuments()
	{
		var user = BusinessService.UserAgent();
		var models = await documentUserRepository.CountRecentPendingByUserAsync(user.Id);

		return models;
	}

	/// <summary>
	/// Shares CreateAsync with CreateV2 but returns only its Results list, whereas the v2 route
	/// returns the whole CreateDocumentsResponse. The SwaggerRequestExample attribute affects only
	/// the generated API description.
	/// </summary>
	[DocumentedApi]
	[HttpPost]
	[SwaggerRequestExample(typeof(CreateDocumentRequest), typeof(CreateDocumentRequestExample))]
	public async Task<List<CreateDocumentResult>> Create(CreateDocumentRequest request)
	{
		var doc = await documentService.CreateAsync(request, User);
		return doc.Results;
	}

	/// <summary>
	/// AddAttachments is checked against the parent document before attachmentService.CreateAsync
	/// receives it.
	/// </summary>
	[HttpPost("{id}/attachments")]
	public async Task<CreateAttachmentsResponse> CreateAttachment(Guid id, CreateAttachmentsRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.AddAttachments);
		return await attachmentService.CreateAsync(doc, request);
	}

	/// <summary>
	/// The leading slash makes this template absolute, so the action answers at /api/v2/documents
	/// and ignores the controller's api/documents prefix.
	/// </summary>
	[HttpPost]
	[Route("/api/v2/documents")]
	public async Task<CreateDocumentsResponse> CreateV2(CreateDocumentRequest request)
	{
		return await documentService.CreateAsync(request, User);
	}

	/// <summary>
	/// Creates a generation entity from the request and returns its model. GetGeneration later
	/// reads the same entity back by its id.
	/// </summary>
	[HttpPost("generation")]
	public async Task<DocumentGenerationModel> Generate(GenerateDocumentsRequest request)
	{
		var entity = await documentService.CreateDocumentGenerationAsync(request, User);
		return mc.ToModel(entity);
	}

	[HttpPost("import")]
	public async Task<ImportDocumentBatchResponse> ImportDocumentsAsync(ImportDocumentBatchRequest request)
	{
		return await documentService.ImportDocumentsAsync(request, User);
	}

	/// <summary>
	/// Both options come from the query: requireFilename defaults to false and templateId to null.
	/// They travel unchanged, with the uploaded body, to ValidateGenerationFileAsync.
	/// </summary>
	[HttpPost("generation/file")]
	public async Task<DocumentGenerationValidationModel> ValidateGenerateFile(UploadModel request,
		[FromQuery] bool requireFilename = false, [FromQuery] Guid? templateId = null)
	{
		return await documentService.ValidateGenerationFileAsync(request, requireFilename, templateId);
	}

	[HttpGet("generation/{id}")]
	public async Task<DocumentGenerationModel> GetGeneration(Guid id)
	{
		var entity = await documentGenerationRepository.SelectByIdAsync(id);
		return mc.ToModel(entity);
	}

	/// <summary>
	/// Without templateId, template stays null and no permission is requested. With one, the
	/// template is loaded and CreateFromTemplate is required before generation. The filename passes
	/// through RemoveFileExtension before it reaches GenerateCsvTemplateAsync.
	/// </summary>
	[HttpGet("csv-template/link")]
	public async Task<TicketModel> GenerateCsvTemplate([FromQuery] string id, [FromQuery] string filename, [FromQuery] Guid? templateId)
	{
		Template template = null;
		if (templateId.HasValue)
		{
			template = await templateRepository.SelectByIdAsync(templateId.Value, false, false);
			await authService.RequirePermissionAsync(User, template, Permissions.CreateFromTemplate);
		}

		return await documentService.GenerateCsvTemplateAsync(id, filename.RemoveFileExtension(), template);
	}

	/// <summary>
	/// Reads the blob with this id from the Temp folder and streams it as text/csv. The download
	/// name is the query filename plus .csv, so a filename of report gives report.csv. Access comes
	/// from the ticket attribute, not from a user permission.
	/// </summary>
	[AuthorizeByAccessTicketAttribute]
	[HttpGet("csv-template/{id}")]
	public async Task<IActionResult> CsvTemplate(Guid id, [FromQuery] string filename)
	{
		var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, id);
		return File(stream, "text/csv", filename + ".csv");
	}

	/// <summary>
	/// Requires AddFiles, then reduces the created file entities to their ids, in the order
	/// CreateFilesAsync returned them.
	/// </summary>
	[HttpPost("{id}/files")]
	public async Task<List<Guid>> PostFiles(Guid id, PostDocumentFilesRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.AddFiles);
		var files = await documentService.CreateFilesAsync(doc, request, User);
		return files.ConvertAll(d => d.Id);
	}

	/// <summary>
	/// No permission is requested in the controller here. The loaded document goes to
	/// DeleteDocumentAsync together with User and a false flag.
	/// </summary>
	[DocumentedApi]
	[HttpDelete("{id}")]
	public async Task Delete(Guid id)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await documentService.DeleteDocumentAsync(doc, User, false);
	}

	/// <summary>
	/// Cancellation is guarded by RefuseApproval. Only the request's Reason reaches CancelAsync.
	/// </summary>
	[DocumentedApi]
	[HttpPost("{id}/cancellation")]
	public async Task Cancel(Guid id, CancelDocumentRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.RefuseApproval);
		await documentService.CancelAsync(doc, request.Reason);
	}

	/// <summary>
	/// Pause and Resume share the PauseResumeDocument permission. Only Reason is read from the
	/// pause request.
	/// </summary>
	[DocumentedApi]
	[HttpPost("{id}/pause")]
	public async Task Pause(Guid id, PauseDocumentRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.PauseResumeDocument);
		await documentService.PauseAsync(doc, request.Reason);
	}

	/// <summary>
	/// EmptyBodyBehavior.Allow lets the body be missing, in which case request is null. The
	/// null-conditional then falls back to false, so a bare POST resumes without removing the
	/// expiration date.
	/// </summary>
	[DocumentedApi]
	[HttpPost("{id}/resume")]
	public async Task Resume(Guid id, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] ResumeDocumentRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.PauseResumeDocument);
		await documentService.ResumeAsync(doc, request?.RemoveExpirationDate ?? false);
	}

	/// <summary>
	/// Attachments are authorized through their owning Document. The attachment is loaded first,
	/// and DeleteAttachments is then checked against attachment.Document.
	/// </summary>
	[HttpDelete("attachments/{id}")]
	public async Task DeleteAttachment(Guid id)
	{
		var attachment = await attachmentRepository.SelectByIdAsync(id, false);

		await authService.RequirePermissionAsync(User, attachment.Document, Permissions.DeleteAttachments);
		await attachmentService.DeleteAsync(attachment);
	}

	/// <summary>
	/// Same pattern as DeleteAttachment, with EditAttachments checked on the owning document before
	/// EditAsync applies the model.
	/// </summary>
	[HttpPut("attachments/{id}")]
	public async Task EditAttachment(Guid id, AttachmentEditModel request)
	{
		var attachment = await attachmentRepository.SelectByIdAsync(id, false);

		await authService.RequirePermissionAsync(User, attachment.Document, Permissions.EditAttachments);
		await attachmentService.EditAsync(attachment, request);
	}

	/// <summary>
	/// The batch actions make no permission call here. They hand User and the request to the
	/// service and return its list of BatchItemResultModel.
	/// </summary>
	[HttpPost("batch/resume")]
	public async Task<List<BatchItemResultModel>> ResumeBatch(ResumeDocumentBatchRequest request)
	{
		return await documentService.ResumeDocumentBatchAsync(request, User);
	}

	[HttpPost("batch/delete")]
	public async Task<List<BatchItemResultModel>> DeleteBatch(List<Guid> ids)
	{
		return await documentService.DeleteDocumentsAsync(ids, User);
	}

	/// <summary>
	/// MoveToFolder is checked against the single document, while MoveBatch below leaves every
	/// check to MoveBatchToFolderAsync.
	/// </summary>
	[DocumentedApi]
	[HttpPost("{id}/folder")]
	public async Task MoveToFolder(Guid id, MoveDocumentRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.MoveToFolder);
		await documentService.MoveToFolderAsync(doc, request, User);
	}

	[DocumentedApi]
	[HttpPost("batch/folder")]
	public async Task<List<BatchItemResultModel>> MoveBatch(MoveDocumentBatchRequest request)
	{
		return await documentService.MoveBatchToFolderAsync(request, User);
	}

	/// <summary>
	/// Anonymous and throttled by the FixedRequestsWindowPerIP rate-limiting policy. Unlike the
	/// authenticated batch actions, no principal is handed to the service, only the request.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("batch/approval")]
	[EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<List<BatchItemResultModel>> ApproveBatch(BatchApprovalRequest request)
	{
		return await documentService.ApproveBatchAsync(request);
	}

	/// <summary>
	/// Same shape as ApproveBatch, routed to RefuseBatchAsync under the same rate-limiting policy.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("batch/refusal")]
	[EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<List<BatchItemResultModel>> RefuseBatch(BatchRefusalRequest request)
	{
		return await documentService.RefuseBatchAsync(request);
	}

	/// <summary>
	/// Certificate signing takes two calls. This start call passes only the route id and the
	/// request to the service. CompleteSignature then loads the document and adds RemoteIpAddress.
	/// </summary>
	[HttpPost("{id}/signature/certificate")]
	public async Task<StartSignatureResponse> StartSignature(Guid id, StartSignatureRequest request)
	{
		return await documentService.StartDocumentSignatureAsync(id, request);
	}

	/// <summary>
	/// Completes the signature on the loaded document without the true flag that the key-based
	/// overload passes.
	/// </summary>
	[HttpPost("{id}/signature")]
	public async Task<CompleteSignatureResponse> CompleteSignature(Guid id, CompleteSignatureRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		return await documentService.CompleteDocumentSignatureAsync(doc, request, RemoteIpAddress);
	}

	/// <summary>
	/// The fast-signature routes carry no document id in the path, so the request and User select
	/// the targets inside the service. Start and complete are separate calls here, while the hsm
	/// and tsp variants are single calls.
	/// </summary>
	[HttpPost("fast-signature/certificate")]
	public async Task<StartSignatureResponse> StartFastSignature(StartFastSignatureRequest request)
	{
		return await documentService.StartFastSignatureAsync(request, User);
	}

	[HttpPost("fast-signature")]
	public async Task<CompleteFastSignatureResponse> CompleteFastSignature(CompleteFastSignatureRequest request)
	{
		return await documentService.CompleteFastSignatureAsync(request, User);
	}

	[HttpPost("fast-signature/hsm")]
	public async Task<HsmFastSignatureResponse> HsmFastSignature(HsmFastSignatureRequest request)
	{
		return await documentService.HsmFastSignatureAsync(request, User);
	}

	[HttpPost("fast-signature/tsp")]
	public async Task<CompleteFastSignatureResponse> TspFastSignature(TspFastSignatureRequest request)
	{
		return await documentService.TspFastSignatureAsync(request, User);
	}

	/// <summary>
	/// Passes the raw route id, not a loaded document, together with the caller's address.
	/// </summary>
	[HttpPost("{id}/electronic-signature")]
	public async Task ElectronicSignature(Guid id, ElectronicSignatureRequest request)
	{
		await documentService.ElectronicSignatureAsync(id, request, RemoteIpAddress);
	}

	/// <summary>
	/// Loads the document with the flags false and true, unlike the one-argument SelectByIdAsync
	/// used elsewhere, before HsmSignatureAsync runs.
	/// </summary>
	[HttpPost("{id}/hsm-signature")]
	public async Task<HsmSignatureResponse> HsmSignature(Guid id, HsmSignatureRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id, false, true);
		return await documentService.HsmSignatureAsync(doc, request, RemoteIpAddress);
	}

	/// <summary>
	/// Order matters here. ValidateApprovalRequest first resolves the caller's role for the given
	/// flow action, and ApproveAsync receives that role, not the raw request, together with the
	/// initials positions and image. A null FlowActionId becomes its type's default before
	/// validation.
	/// </summary>
	[HttpPost("{id}/approval")]
	public async Task Approval(Guid id, ApprovalRequest request)
	{
		var user = BusinessService.UserAgent();
		var doc = await documentRepository.SelectByIdAsync(id);
		var role = approverService.ValidateApprovalRequest(doc, request.FlowActionId.GetValueOrDefault(), user);
		await documentService.ApproveAsync(doc, role, user, request.SignatureInitialsPositions, request.InitialsImage);
	}

	[HttpGet("scan-session/{scanSessionId}")]
	public async Task<LoadScanSessionResponse> LoadScanSession(Guid scanSessionId)
	{
		return await scanService.LoadScanSessionAsync(scanSessionId);
	}

	/// <summary>
	/// A document that is not scanned returns Success = false at once and never reaches the scan
	/// service. A scanned one is looked up by doc.Key rather than by its id.
	/// </summary>
	[HttpGet("{id}/scan-info")]
	public async Task<Scanner.Api.Documents.DocumentLookupResponse> ScannedDocumentInfo(Guid id)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		if (!doc.IsScanned)
		{
			return new Scanner.Api.Documents.DocumentLookupResponse { Success = false };
		}

		return await scanService.GetScannedDocumentInfoAsync(doc.Key);
	}

	/// <summary>
	/// RelativeReturnUrl and Multifile are the only request fields read. The service's string is
	/// returned as is.
	/// </summary>
	[HttpPost("create-scan-session")]
	public async Task<string> CreateScanSession(CreateScanSessionRequest request)
	{
		return await scanService.CreateScanSessionAsync(request.RelativeReturnUrl, request.Multifile);
	}

	[DocumentedApi]
	[HttpGet("{id}/signatures-details")]
	public async Task<DocumentSignaturesInfoModel> GetSignaturesDetails(Guid id)
	{
		return await documentService.GetSignaturesInfoAsync(id, User);
	}

	/// <summary>
	/// The lookup is made with true, and IsDeleted then picks the permission: a deleted document is
	/// checked against RestoreDocument, a live one against SendApproval. preview and
	/// RemoteIpAddress travel into the ticket generation.
	/// </summary>
	[DocumentedApi]
	[HttpGet("{id}/ticket")]
	public async Task<TicketModel> GetTicket(Guid id, DocumentTicketType type, bool preview = false)
	{
		var doc = await documentRepository.SelectSimpleSubscriptionByIdAsync(id, true);

		var permission = doc.IsDeleted ? Permissions.RestoreDocument : Permissions.SendApproval;
		await authService.RequirePermissionAsync(User, doc, permission);

		return new TicketModel
		{
			Location = await documentService.GenerateDocumentDownloadTicketAsync(doc, type, User, preview, RemoteIpAddress)
		};
	}

	/// <summary>
	/// SendApproval is checked on the document loaded by subscription, but the marks are fetched by
	/// the route id.
	/// </summary>
	[HttpGet("{id}/marks")]
	public async Task<List<DocumentMarkModel>> GetMarks(Guid id)
	{
		var doc = await documentRepository.SelectSimpleSubscriptionByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.SendApproval);
		return await documentMarkService.GetDocumentMarksAsync(id);
	}

	/// <summary>
	/// Applies the same checks as GetTicket. The v2 shape adds the name from GetDocumentFileName
	/// for the same ticket type alongside the location.
	/// </summary>
	[HttpGet("/api/v2/documents/{id}/ticket")]
	public async Task<TicketFileModel> GetTicketV2(Guid id, DocumentTicketType type, bool preview = false)
	{
		var doc = await documentRepository.SelectSimpleSubscriptionByIdAsync(id, true);

		var permission = doc.IsDeleted ? Permissions.RestoreDocument : Permissions.SendApproval;
		await authService.RequirePermissionAsync(User, doc, permission);

		var model = new TicketFileModel
		{
			Location = await documentService.GenerateDocumentDownloadTicketAsync(doc, type, User, preview, RemoteIpAddress),
			Filename = documentService.GetDocumentFileName(doc, type)
		};

		return model;
	}

	/// <summary>
	/// IsPrivate on the attachment selects ViewPrivateAttachments over ViewAttachments, checked
	/// against the owning document. The null goes into the ticket position that
	/// GetAttachmentDownloadTicket fills with the client's ticket.
	/// </summary>
	[HttpGet("attachments/{id}/ticket")]
	public async Task<TicketModel> GetAttachmentTicket(Guid id, bool preview = false)
	{
		var att = await attachmentRepository.SelectByIdAsync(id);

		var permission = att.IsPrivate ? Permissions.ViewPrivateAttachments : Permissions.ViewAttachments;
		await authService.RequirePermissionAsync(User, att.Document, permission);

		return new TicketModel
		{
			Location = await attachmentService.GenerateDownloadTicketAsync(att, RemoteIpAddress, null, preview)
		};
	}

	/// <summary>
	/// Only files of type EnvelopePart are found. The permission is checked on the document named
	/// by file.DocumentId, so the route needs no document id. printVersion is always false here.
	/// </summary>
	[HttpGet("envelopes/files/{fileId}/ticket")]
	public async Task<TicketModel> GetEnvelopeDocumentFile(Guid fileId, bool? preview)
	{
		var file = await documentFileRepository.SelectByIdAndTypeAsync(fileId, DocumentFileTypes.EnvelopePart);

		var doc = await documentRepository.SelectSimpleByIdAsync(file.DocumentId);

		await authService.RequirePermissionAsync(User, doc, Permissions.SendApproval);

		return new TicketModel
		{
			Location = await documentService.GenerateDocumentFileDownloadTicketAsync(file, false, RemoteIpAddress,
				preview)
		};
	}

	/// <summary>
	/// Streams content directly after SendApproval. The cast holds because, with preview false,
	/// getFileOrPreviewAsync returns File(stream, contentType, name), which is a FileStreamResult.
	/// </summary>
	[DocumentedApi]
	[HttpGet("{id}/content")]
	public async Task<FileStreamResult> GetContent(Guid id, DocumentDownloadTypes type)
	{
		var doc = await documentRepository.SelectSimpleSubscriptionByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.SendApproval);

		return (FileStreamResult)await getFileOrPreviewAsync(id, type);
	}

	/// <summary>
	/// Reads the whole file into memory and returns the bytes, which JSON serialization emits as
	/// base64. Both using declarations dispose at method exit, after ToArray has copied the bytes.
	/// fileStream exists only so the source stream is disposed.
	/// </summary>
	[DocumentedApi]
	[HttpGet("{id}/content-b64")]
	public async Task<DocumentContentModel> GetContentB64(Guid id, DocumentDownloadTypes type)
	{
		var doc = await documentRepository.SelectSimpleSubscriptionByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.SendApproval);

		var (stream, name, contentType) = await documentService.GetDocumentFileAsync(id, type, false);

		using var fileStream = stream;
		using var documentStream = stream.ToMemoryStream();

		return new DocumentContentModel
		{
			Bytes = documentStream.ToArray(),
			Name = name,
			ContentType = contentType
		};
	}

	/// <summary>
	/// The file lookup matches fileId, this doc.Id and the Result type together. A file id from
	/// another document, or of another type, does not match.
	/// </summary>
	[HttpGet("{id}/ticket/files/{fileId}")]
	public async Task<TicketModel> GetFileTicket(Guid id, Guid fileId, bool printVersion, bool? preview)
	{
		var doc = await documentRepository.SelectSimpleByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.SendApproval);

		var file = await documentFileRepository.SelectByIdDocumentTypeAsync(fileId, doc.Id, DocumentFileTypes.Result);

		return new TicketModel
		{
			Location = await documentService.GenerateDocumentFileDownloadTicketAsync(file, printVersion,
				RemoteIpAddress, preview)
		};
	}

	/// <summary>
	/// Shared by the ticket-authorized download actions, where isFile is true only for the
	/// files/... routes. In preview the download name is omitted, so File sets no attachment
	/// Content-Disposition and the browser may show the content inline. Otherwise name becomes the
	/// attachment filename.
	/// </summary>
	private async Task<IActionResult> getFileOrPreviewAsync(Guid id, DocumentDownloadTypes type,
		bool preview = false, bool isFile = false)
	{
		var (stream, name, contentType) = await documentService.GetDocumentFileAsync(id, type, isFile, preview);
		if (preview)
		{
			return File(stream, contentType);
		}

		return File(stream, contentType, name);
	}

	/// <summary>
	/// Applies the same preview rule to attachments. GetFileAsync takes only the id, so preview
	/// changes only the response headers.
	/// </summary>
	private async Task<IActionResult> getAttachmentOrPreviewAsync(Guid id, bool preview = false)
	{
		var (stream, name, contentType) = await attachmentService.GetFileAsync(id);
		if (preview)
		{
			return File(stream, contentType);
		}

		return File(stream, contentType, name);
	}

	/// <summary>
	/// Events stay readable for deleted documents under RestoreDocument, using the same IsDeleted
	/// switch as GetTicket. The event queries use doc.Id from the loaded entity.
	/// </summary>
	[HttpGet("{id}/events")]
	public async Task<List<DocumentEventModel>> GetEvents(Guid id)
	{
		var doc = await documentRepository.SelectSimpleByIdAsync(id, true);

		var permission = doc.IsDeleted ? Permissions.RestoreDocument : Permissions.SendApproval;
		await authService.RequirePermissionAsync(User, doc, permission);

		return await documentService.GetDocumentEventsAsync(doc.Id);
	}

	/// <summary>
	/// Same permission switch as GetEvents. eventId is passed with doc.Id, so the details are
	/// requested within the loaded document.
	/// </summary>
	[HttpGet("{id}/events/{eventId}")]
	public async Task<DocumentEventDetailsModel> GetEventDetail(Guid id, int eventId)
	{
		var doc = await documentRepository.SelectSimpleByIdAsync(id, true);

		var permission = doc.IsDeleted ? Permissions.RestoreDocument : Permissions.SendApproval;
		await authService.RequirePermissionAsync(User, doc, permission);

		return await documentService.GetDocumentEventDetailsAsync(doc.Id, eventId);
	}

	/// <summary>
	/// Passes FlowActionId, Resend, RecipientType and User to the authentication service. The sms
	/// route reuses this method after forcing the recipient type.
	/// </summary>
	[HttpPost("authentication-code")]
	public async Task<SendAuthenticationCodeResponse> SendElectronicSignatureAuthenticationCode(
		SendAuthenticationCodeRequest request)
	{
		return await electronicSignatureAuthenticationService.SendFlowActionAuthenticationCodeAsync(request.FlowActionId,
				request.Resend, request.RecipientType, User);
	}

	/// <summary>
	/// Overwrites RecipientType with PhoneNumber whatever the client sent, then returns the
	/// delegated Task without awaiting it. Overload resolution on SendAuthenticationCodeRequest
	/// picks the authenticated method, not the public one further down.
	/// </summary>
	[HttpPost("sms-authentication-code")]
	public Task<SendAuthenticationCodeResponse> SendElectronicSignatureSmsAuthenticationCode(
		SendAuthenticationCodeRequest request)
	{
		request.RecipientType = RecipientType.PhoneNumber;
		return SendElectronicSignatureAuthenticationCode(request);
	}

	[HttpPost("pix-authentication")]
	public async Task<ElectronicSignaturePixAuthenticationResponse> GenerateElectronicSignaturePixAuthentication(
		ElectronicSignaturePixAuthenticationRequest request)
	{
		return await electronicSignatureAuthenticationService.GenerateFlowActionPixAuthenticationAsync(request.FlowActionId);
	}

	[HttpPost("bio-session")]
	public async Task<ElectronicSignatureStartBioSessionResponse>
		GenerateElectronicSignatureBioSession(ElectronicSignatureStartBioSessionRequest request)
	{
		return await electronicSignatureAuthenticationService.GenerateFlowActionBioSessionAsync(request.FlowActionId, request.SessionType);
	}

	/// <summary>
	/// Hands the request and the caller's RemoteIpAddress to consent registration.
	/// </summary>
	[HttpPost("biometric-consent")]
	public async Task RegisterBiometricConsent(BiometricConsentRegistrationRequest request)
	{
		await electronicSignatureAuthenticationService.RegisterFlowActionBiometricConsentAsync(request,
			RemoteIpAddress);
	}

	/// <summary>
	/// RequirePermission demands RestoreDocument before the action runs. The agent is read during
	/// the request, and only its Id goes to IRestoreDocumentsJob.RunAsync with the document ids.
	/// The returned string is the scheduler's result, produced without waiting for the job.
	/// JobCancellationToken.Null is Hangfire's placeholder token argument.
	/// </summary>
	[HttpPost("restore")]
	[RequirePermission(Permissions.RestoreDocument, true)]
	public string RestoreDocument(DocumentRestoreRequest request)
	{
		var agent = business.CurrentAgent;
		return jobScheduler.Enqueue<IRestoreDocumentsJob>(j =>
			j.RunAsync(agent.Id, request.Ids, JobCancellationToken.Null));
	}

	/// <summary>
	/// Status restoration needs RestoreFinishedDocument and queues RunRestoreStatusAsync instead,
	/// adding the flag for removing expiration dates from expired documents.
	/// </summary>
	[HttpPost("restore-status")]
	[RequirePermission(Permissions.RestoreFinishedDocument, true)]
	public string RestoreDocumentStatus(RestoreDocumentStatusRequest request)
	{
		var agent = business.CurrentAgent;
		return jobScheduler.Enqueue<IRestoreDocumentsJob>(j =>
			j.RunRestoreStatusAsync(agent.Id, request.Ids, request.RemoveExpirationDateForExpiredDocs,
				JobCancellationToken.Null));
	}

	/// <summary>
	/// allOrganizations is a query flag that defaults to false. It goes to ListRecoverableAsync
	/// together with User.
	/// </summary>
	[HttpGet("recoverable")]
	public async Task<PaginatedSearchResponse<DocumentListModel>> ListRecoverable(
		[FromQuery] DocumentListParameters searchParams, [FromQuery] bool allOrganizations = false)
	{
		return await documentService.ListRecoverableAsync(searchParams, User, allOrganizations);
	}

	[HttpGet("recovery-permissions")]
	public DocumentRecoveryPermissionsModel GetRecoveryPermissions()
	{
		return documentService.GetRecoveryPermissions(User);
	}

	/// <summary>
	/// The restoration scope is derived from the caller first, then passed with the requested
	/// document ids to the batch service.
	/// </summary>
	[HttpPost("restorations/ongoing")]
	public async Task<List<BatchDocumentsModel>> ListOngoingRestorations(BatchOnGoingDocumentsRequest request)
	{
		var scope = documentService.GetRestorationScope(User);
		return await documentBatchService.GetOngoingRestorationsAsync(scope, request.DocumentIds);
	}

	/// <summary>
	/// Chooses the permission the same way the two job endpoints do: the Status type needs
	/// RestoreFinishedDocument and every other type needs RestoreDocument.
	/// RequireRestorePermissionAsync is awaited on the whole id list before the batch is created.
	/// </summary>
	[HttpPost("restorations")]
	public async Task<DocumentBatchModel> CreateRestorationBatch(CreateRestorationBatchRequest request)
	{
		var permission = request.Type == DocumentRestorationTypes.Status
			? Permissions.RestoreFinishedDocument
			: Permissions.RestoreDocument;
		await documentService.RequireRestorePermissionAsync(User, request.Ids, permission);
		var batch = await documentBatchService.CreateRestorationBatchAsync(request.Ids, request.Type, request.RemoveExpirationDateForExpiredDocs);
		return mc.ToModel(batch);
	}

	/// <summary>
	/// The share link requires SendApproval on the loaded document before GetShareLinkAsync builds
	/// it.
	/// </summary>
	[HttpPost("{id}/share-link")]
	public async Task<ShareLinkModel> GetShareLink(Guid id, ShareLinkRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.SendApproval);
		return await documentService.GetShareLinkAsync(doc, request);
	}

	/// <summary>
	/// The ticket-authorized downloads below differ only in the download type and in the preview
	/// and isFile values they pass to the two helpers.
	/// </summary>
	[AuthorizeByAccessTicketAttribute]
	[HttpGet("attachments/{id}/file")]
	public async Task<IActionResult> DownloadAttachment(Guid id)
	{
		return await getAttachmentOrPreviewAsync(id);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("attachments/{id}/file-preview")]
	public async Task<IActionResult> DownloadAttachmentPreview(Guid id)
	{
		return await getAttachmentOrPreviewAsync(id, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/original")]
	public async Task<IActionResult> DownloadOriginalDocument(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Original);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/original-preview")]
	public async Task<IActionResult> DownloadOriginalDocumentPreview(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Original, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/signatures")]
	public async Task<IActionResult> DownloadSignedDocument(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.WithSignatures);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/signatures-preview")]
	public async Task<IActionResult> DownloadSignedDocumentPreview(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.WithSignatures, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/printer-friendly")]
	public async Task<IActionResult> DownloadPrinterFriendlyDocument(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Printable);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/printer-friendly-preview")]
	public async Task<IActionResult> DownloadPrinterFriendlyDocumentPreview(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Printable, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/signatures-manifest")]
	public async Task<IActionResult> DownloadSignaturesManifestDocument(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.SignaturesManifest);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/signatures-manifest-preview")]
	public async Task<IActionResult> DownloadSignaturesManifestDocumentPreview(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.SignaturesManifest, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/signature-marks")]
	public async Task<IActionResult> DownloadSignatureMarksDocument(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.SignatureMarks);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/original-with-marks")]
	public async Task<IActionResult> DownloadOriginalDocumentWithMarks(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.OriginalWithSignatureMarks);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/original-with-marks-preview")]
	public async Task<IActionResult> DownloadOriginalDocumentWithMarksPreview(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.OriginalWithSignatureMarks, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/signing-tags")]
	public async Task<IActionResult> DownloadSigningTags(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.SigningTags);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("{id}/signing-tags-preview")]
	public async Task<IActionResult> DownloadSigningTagsPreview(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.SigningTags, true);
	}

	/// <summary>
	/// The files/... routes pass isFile as true, so the route id reaches GetDocumentFileAsync with
	/// that flag set instead of as a plain document id.
	/// </summary>
	[AuthorizeByAccessTicketAttribute]
	[HttpGet("files/{id}")]
	public async Task<IActionResult> DownloadFile(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Original, false, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("files-preview/{id}")]
	public async Task<IActionResult> DownloadFilePreview(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Original, true, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("files/{id}/printer-friendly")]
	public async Task<IActionResult> DownloadFilePrinterFriendly(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Printable, false, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("files/{id}/printer-friendly-preview")]
	public async Task<IActionResult> DownloadFilePrinterFriendlyPreview(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Printable, true, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("files/{id}/signature-marks")]
	public async Task<IActionResult> DownloadFileSignatureMarks(Guid id)
	{
		return await getFileOrPreviewAsync(id, DocumentDownloadTypes.SignatureMarks, false, true);
	}

	[AuthorizeByAccessTicketAttribute]
	[HttpGet("marks/{markId}/image")]
	public async Task<IActionResult> GetImage(Guid markId)
	{
		var (stream, name) = await documentMarkService.GetImageAsync(markId);
		return File(stream, name);
	}

	/// <summary>
	/// The evidence content, content type and filename all come from the service. The action only
	/// wraps them in File.
	/// </summary>
	[AuthorizeByAccessTicketAttribute]
	[HttpGet("evidences/{id}")]
	public async Task<IActionResult> GetSignatureEvidence(Guid id)
	{
		var (content, contentType, filename) = await documentService.GetSignatureDocumentEvidencesModelAsync(id);
		return File(content, contentType, filename);
	}

	/// <summary>
	/// Anonymous. The ticket query value and User, which may be unauthenticated, go to
	/// RetrieveDocumentFromObserverTicketAsync.
	/// </summary>
	[AllowAnonymous]
	[HttpGet("observer")]
	public async Task<DocumentModel> GetDocumentForObserver(string ticket)
	{
		return await documentService.RetrieveDocumentFromObserverTicketAsync(ticket, User);
	}

	/// <summary>
	/// getPendingSignatureTickets defaults to false. The key, ticket and caller address go to
	/// GetPublicInfoAsync together.
	/// </summary>
	[AllowAnonymous]
	[HttpGet("keys/{key}")]
	public async Task<PublicActionInfoModel> GetPublicInfo(string key, [FromQuery] string ticket,
		[FromQuery] bool getPendingSignatureTickets = false)
	{
		return await documentService.GetPublicInfoAsync(key, ticket, getPendingSignatureTickets, RemoteIpAddress);
	}

	/// <summary>
	/// Both centralized-signing routes are anonymous and share the FixedRequestsWindowPerIP limit,
	/// and the caller's address reaches the service.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("keys/{key}/centralized/ticket")]
	[EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<CentralizedParticipantTicketResponse> GetCentralizedParticipantTicket(
		string key, CentralizedParticipantTicketRequest request)
	{
		return await documentService.GetCentralizedParticipantTicketAsync(key, request, RemoteIpAddress);
	}

	[AllowAnonymous]
	[HttpGet("keys/{key}/centralized")]
	[EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<CentralizedSigningInfoModel> GetCentralizedInfo(string key, [FromQuery] string ticket)
	{
		return await documentService.GetCentralizedInfoAsync(key, ticket, RemoteIpAddress);
	}


	[AllowAnonymous]
	[HttpGet("public/batch/{ticket}")]
	[EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<PublicMultiActionInfoModel> GetBatchDocumentPublicInfoAsync(string ticket)
	{
		return await documentService.GetPublicBatchInfoAsync(ticket);
	}

	/// <summary>
	/// The absolute /s/{ticket} route lies outside api/documents. Redirect answers with a 302 to
	/// the URI the service resolves from the ticket.
	/// </summary>
	[AllowAnonymous]
	[Route("/s/{ticket}")]
	[HttpGet]
	public async Task<IActionResult> RedirectToPublicSignatureAsync(string ticket)
	{
		var uri = await documentService.GetPublicSignatureRedirectUrlAsync(ticket);
		return Redirect(uri.ToString());
	}

	/// <summary>
	/// ResolveGroupLinkTicketAsync rewrites request.Ticket, using the route key, before
	/// PublicApproveAsync reads the request. Reversing the two calls would hand the service the
	/// unresolved ticket.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("keys/{key}/approval")]
	public async Task ApprovePublicAsync(string key, PublicApprovalRequest request)
	{
		request.Ticket =
			await documentService.ResolveGroupLinkTicketAsync(request.Ticket, request.UserId, request.FlowActionId, key);
		await documentService.PublicApproveAsync(key, request, RemoteIpAddress);
	}

	[AllowAnonymous]
	[HttpPost("public/action-ticket")]
	public async Task RefreshTicket(string ticket)
	{
		await flowActionService.RefreshTicketAsync(ticket);
	}

	/// <summary>
	/// The user is resolved from actionTicket before the upload starts, and only its Subject is
	/// passed. The raw Request object goes to UploadAsync with the upload ticket.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("/api/documents/public/action-ticket/upload")]
	[DisableFormValueModelBinding]
	public async Task<IActionResult> UploadWithActionTicket(string ticket, string actionTicket)
	{
		var user = await flowActionService.GetActionUserFromTicketAsync(actionTicket);
		var model = await uploadService.UploadAsync(Request, ticket, user.Subject);
		return Ok(model);
	}

	/// <summary>
	/// Key-based download. The document comes from SelectByKeyAsync with the caller's address and
	/// three flags. The principal passed is null, and the client's ticket is passed instead.
	/// </summary>
	[AllowAnonymous]
	[AuthorizeDocumentValidation]
	[HttpGet("keys/{key}/ticket")]
	public async Task<TicketModel> GetDownloadTicket(string key, DocumentTicketType type, string ticket, bool preview = false)
	{
		var doc = await documentRepository.SelectByKeyAsync(key, RemoteIpAddress, true, false, true);

		return new TicketModel
		{
			Location = await documentService.GenerateDocumentDownloadTicketAsync(doc, type, null, preview, RemoteIpAddress, ticket)
		};
	}

	/// <summary>
	/// DecodeActionTicketForDocumentAsync decodes the ticket against the loaded document and yields
	/// the action ticket and its user. The marks are then built from these without awaiting.
	/// </summary>
	[AllowAnonymous]
	[HttpGet("keys/{key}/marks")]
	public async Task<List<DocumentMarkModel>> GetMarksFromActionTicketAsync(string key, [FromQuery] string ticket)
	{
		var document = await documentRepository.SelectByKeyAsync(key, RemoteIpAddress);
		var (actionTicket, user) = await flowActionService.DecodeActionTicketForDocumentAsync(ticket, document);

		return documentMarkService.GetMarksForActionTicket(document, actionTicket, user);
	}

	/// <summary>
	/// SelectByKeyRequiredAsync finds the file directly from the key and the caller's address. No
	/// separate document lookup is made.
	/// </summary>
	[AllowAnonymous]
	[Route("files/keys/{key}/ticket")]
	[HttpGet]
	[AuthorizeDocumentValidation]
	public async Task<TicketModel> GetFileDownloadTicket(string key, bool printVersion, bool? preview, string ticket)
	{
		var file = await documentFileRepository.SelectByKeyRequiredAsync(key, RemoteIpAddress);

		return new TicketModel
		{
			Location = await documentService.GenerateDocumentFileDownloadTicketAsync(file, printVersion,
				RemoteIpAddress, preview, ticket)
		};
	}

	[AllowAnonymous]
	[Route("keys/{key}/attachments/{id}")]
	[HttpGet]
	[AuthorizeDocumentValidation]
	public async Task<TicketModel> GetAttachmentDownloadTicket(Guid id, string key, string ticket, bool preview = false)
	{
		var attachment = await attachmentService.SelectByDocumentKeyAsync(id, key, RemoteIpAddress);

		return new TicketModel
		{
			Location = await attachmentService.GenerateDownloadTicketAsync(attachment, RemoteIpAddress, ticket, preview)
		};
	}

	/// <summary>
	/// The file id comes from the route independently of the key. The DocumentId comparison
	/// therefore keeps the file tied to the keyed document. For example, a key for document A
	/// combined with an envelope part of document B throws InvalidAttachmentId.
	/// </summary>
	[AllowAnonymous]
	[Route("keys/{key}/envelope/files/{id}/ticket")]
	[HttpGet]
	[AuthorizeDocumentValidation]
	public async Task<TicketModel> GetEnvelopeFileDownloadTicket(Guid id, string key, bool? preview, string ticket)
	{
		var doc = await documentRepository.SelectByKeyAsync(key, RemoteIpAddress);
		var file = await documentFileRepository.SelectByIdAndTypeAsync(id, DocumentFileTypes.EnvelopePart);
		if (file.DocumentId != doc.Id)
		{
			throw exception.Api(ErrorCodes.InvalidAttachmentId);
		}

		return new TicketModel
		{
			Location = await documentService.GenerateDocumentFileDownloadTicketAsync(file, false, RemoteIpAddress,
				preview, ticket)
		};
	}

	/// <summary>
	/// Resolves the group-link ticket with the key before the public certificate start, as
	/// ApprovePublicAsync does.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("keys/{key}/signature/certificate")]
	public async Task<StartSignatureResponse> StartSignature(string key, PublicStartSignatureRequest request)
	{
		request.Ticket =
			await documentService.ResolveGroupLinkTicketAsync(request.Ticket, request.UserId, request.FlowActionId, key);
		return await documentService.StartPublicDocumentSignatureAsync(key, request, RemoteIpAddress);
	}

	/// <summary>
	/// Completion loads by key with the caller's address and passes true, the flag the id-based
	/// CompleteSignature omits.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("keys/{key}/signature")]
	public async Task<CompleteSignatureResponse> CompleteSignature(string key, CompleteSignatureRequest request)
	{
		var doc = await documentRepository.SelectByKeyAsync(key, RemoteIpAddress);
		return await documentService.CompleteDocumentSignatureAsync(doc, request, RemoteIpAddress, true);
	}

	/// <summary>
	/// Public code requests resolve the ticket with a null key and false, unlike the keyed actions.
	/// The sms and email variants overwrite RecipientType and reach this overload because they hold
	/// a PublicSendAuthenticationCodeRequest.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("public/authentication-code")]
	public async Task<SendAuthenticationCodeResponse> SendElectronicSignatureAuthenticationCode(
		PublicSendAuthenticationCodeRequest request)
	{
		request.Ticket = await documentService.ResolveGroupLinkTicketAsync(request.Ticket, request.UserId,
			request.FlowActionId, null, false);
		return await electronicSignatureAuthenticationService.PublicSendAuthenticationCodeAsync(request);
	}

	[AllowAnonymous]
	[HttpPost("public/sms-authentication-code")]
	public Task<SendAuthenticationCodeResponse> SendElectronicSignatureSmsAuthenticationCode(
		PublicSendAuthenticationCodeRequest request)
	{
		request.RecipientType = RecipientType.PhoneNumber;
		return SendElectronicSignatureAuthenticationCode(request);
	}

	[AllowAnonymous]
	[HttpPost("public/email-authentication-code")]
	public Task<SendAuthenticationCodeResponse> SendElectronicSignatureEmailAuthenticationCode(
		PublicSendAuthenticationCodeRequest request)
	{
		request.RecipientType = RecipientType.Email;
		return SendElectronicSignatureAuthenticationCode(request);
	}

	[AllowAnonymous]
	[HttpPost("public/pix-authentication")]
	public async Task<ElectronicSignaturePixAuthenticationResponse> PublicGenerateElectronicSignaturePixAuthentication(
		PublicElectronicSignaturePixAuthenticationRequest request)
	{
		request.Ticket = await documentService.ResolveGroupLinkTicketAsync(request.Ticket, request.UserId,
			request.FlowActionId, null, false);
		return await electronicSignatureAuthenticationService.PublicGenerateFlowActionPixAuthenticationAsync(request);
	}

	/// <summary>
	/// The resolved value is kept in a local and passed as the first argument, instead of being
	/// written back into request.Ticket as the sibling public actions do.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("public/bio-session")]
	public async Task<ElectronicSignatureStartBioSessionResponse>
		PublicGenerateElectronicSignatureBioSession(PublicElectronicSignatureStartBioSessionRequest request)
	{
		var flowActionId = await documentService.ResolveGroupLinkTicketAsync(request.Ticket, request.UserId,
			request.FlowActionId, null, false);
		return await electronicSignatureAuthenticationService.PublicGenerateFlowActionBioSessionAsync(
			flowActionId, request.SessionType);
	}
	
	[AllowAnonymous]
	[HttpPost("public/biometric-consent")]
	public async Task PublicRegisterBiometricConsent(BiometricConsentRegistrationRequest request)
	{
		await electronicSignatureAuthenticationService.PublicRegisterFlowActionBiometricConsentAsync(request,
			RemoteIpAddress);
	}
	
	/// <summary>
	/// Only AuthenticationId and CompleteTicket are read from the request. No ticket resolution
	/// happens first.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("public/bio-session/completion")]
	public async Task<ElectronicSignatureCompleteBioSessionResponse> PublicCompleteElectronicSignatureBioSession(
		ElectronicSignatureCompleteBioSessionRequest request)
	{
		return await electronicSignatureAuthenticationService.CompleteElectronicSignatureBioSessionAsync(request.AuthenticationId, request.CompleteTicket);
	}

	/// <summary>
	/// Resolves the ticket with the route key before PublicElectronicSignatureAsync sees the
	/// request. This is the same order as the public approval and refusal actions.
	/// </summary>
	[AllowAnonymous]
	[HttpPost("keys/{key}/electronic-signature")]
	public async Task ElectronicSignature(string key, PublicElectronicSignatureRequest request)
	{
		request.Ticket = await documentService.ResolveGroupLinkTicketAsync(request.Ticket, request.UserId,
			request.FlowActionId, key);
		await documentService.PublicElectronicSignatureAsync(key, request, RemoteIpAddress);
	}

	/// <summary>
	/// v1 unwraps Document from the service response. The v2 route below returns the full response
	/// and forwards offset, which is null when omitted.
	/// </summary>
	[AllowAnonymous]
	[DocumentedApi]
	[HttpGet("keys/{key}/signatures")]
	[AuthorizeDocumentValidation]
	public async Task<DocumentSignaturesInfoModel> GetSignaturesInfo(string key)
	{
		var response = await documentService.GetSignaturesInfoAsync(key, RemoteIpAddress);
		return response.Document;
	}

	[AllowAnonymous]
	[HttpGet("/api/v2/documents/keys/{key}/signatures")]
	[AuthorizeDocumentValidation]
	public async Task<DocumentSignaturesInfoResponse> GetSignaturesInfoV2(string key, int? offset = null)
	{
		return await documentService.GetSignaturesInfoAsync(key, RemoteIpAddress, offset);
	}

	/// <summary>
	/// Takes the signature data from the body, not from a document key, and uses the
	/// AuthorizeDocumentValidation variant with true.
	/// </summary>
	[AllowAnonymous]
	[DocumentedApi]
	[HttpPost("validate-signatures")]
	[AuthorizeDocumentValidation(true)]
	public async Task<List<SignerModel>> GetSignaturesInfo([FromBody] SignaturesInfoRequest request)
	{
		return await documentService.GetSignaturesInfoAsync(request);
	}

	/// <summary>
	/// After SendApproval, GetRefusal builds the model from the loaded document without awaiting.
	/// </summary>
	[HttpGet("{id}/refusal")]
	public async Task<RefusalModel> GetRefusal(Guid id)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.SendApproval);
		return documentService.GetRefusal(doc);
	}

	/// <summary>
	/// No permission call is made here. The request, the document and User go to RefuseAsync.
	/// </summary>
	[DocumentedApi]
	[HttpPost("{id}/refusal")]
	public async Task Refuse(Guid id, [FromBody] RefusalRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await documentService.RefuseAsync(request, doc, User);
	}

	[AllowAnonymous]
	[HttpPost("keys/{key}/refusal")]
	public async Task RefusePublic(string key, PublicRefusalRequest request)
	{
		request.Ticket =
			await documentService.ResolveGroupLinkTicketAsync(request.Ticket, request.UserId, request.FlowActionId, key);
		await documentService.PublicRefuseAsync(key, request, RemoteIpAddress);
	}

	/// <summary>
	/// The permission is checked first, then the envelope guard. Envelopes are rejected with
	/// DocumentIsEnvelope and are handled by EnvelopeAddVersion, which applies the opposite test.
	/// </summary>
	[DocumentedApi]
	[HttpPost("{id}/versions")]
	public async Task AddVersion(Guid id, [FromBody] DocumentAddVersionRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.CreateVersion);

		if (doc.IsEnvelope)
		{
			throw exception.Api(ErrorCodes.DocumentIsEnvelope);
		}

		await documentService.ReplaceDocumentVersionAsync(doc, request);
	}

	/// <summary>
	/// enableNotifications is false unless the request sets it. It is passed to RestartFlowAsync
	/// after the RestartFlow check.
	/// </summary>
	[HttpPost("{id}/flow-restart")]
	public async Task RestartFlow(Guid id, bool enableNotifications = false)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.RestartFlow);
		await documentService.RestartFlowAsync(doc, enableNotifications);
	}

	[DocumentedApi]
	[HttpPost("{id}/envelope/versions")]
	public async Task EnvelopeAddVersion(Guid id, [FromBody] EnvelopeAddVersionRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.CreateVersion);

		if (!doc.IsEnvelope)
		{
			throw exception.Api(ErrorCodes.DocumentIsNotEnvelope);
		}

		await documentService.EnvelopeAddVersionAsync(doc, request);
	}

	[HttpGet("{id}/meetings")]
	public async Task<List<MeetingModel>> GetMeetings(Guid id)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.ListMeetings);
		return await meetingService.ListByDocumentIdAsync(id);
	}

	/// <summary>
	/// The meeting id is accepted only if it appears in this document's list, so the ticket stays
	/// tied to a document that was checked for ListMeetings. Otherwise MeetingNotFound is thrown.
	/// The ticket itself is then issued by meeting id alone.
	/// </summary>
	[HttpGet("{id}/meetings/{meetingId}/ticket")]
	public async Task<TicketModel> GetMeetingDownloadTicket(Guid id, Guid meetingId)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.ListMeetings);
		var meetings = await meetingService.ListByDocumentIdAsync(id);
		if (!meetings.Exists(m => m.Id == meetingId))
		{
			throw exception.Api(ErrorCodes.MeetingNotFound);
		}
		var location = await meetingService.GenerateDownloadTicketAsync(meetingId);

		return new TicketModel { Location = location };
	}

	/// <summary>
	/// Ticket-authorized. Streams the recording by meeting id without any document lookup.
	/// </summary>
	[AuthorizeByAccessTicketAttribute]
	[HttpGet("meetings/{meetingId}/recording")]
	public async Task<IActionResult> DownloadMeeting(Guid meetingId)
	{
		var (stream, name, contentType) = await meetingService.DownloadAsync(meetingId);
		return File(stream, contentType, name);
	}

	/// <summary>
	/// Applies the same membership check as the ticket action, under DeleteMeetings, before the
	/// meeting is deleted.
	/// </summary>
	[HttpDelete("{id}/meetings/{meetingId}")]
	public async Task DeleteMeeting(Guid id, Guid meetingId)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.DeleteMeetings);
		var meetings = await meetingService.ListByDocumentIdAsync(id);
		if (!meetings.Exists(m => m.Id == meetingId))
		{
			throw exception.Api(ErrorCodes.MeetingNotFound);
		}
		await meetingService.DeleteAsync(meetingId);
	}

	[HttpPost("{id}/meetings")]
	public async Task<ZoomCreateMeetingResponse> CreateMeeting(Guid id)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.CreateMeetings);
		var route = await meetingService.CreateAsync(doc);

		return route;
	}


	/// <summary>
	/// Builds one creation-date query and counts it twice: once whole, and once narrowed by
	/// IsEnvelope. With 40 documents in range of which 6 are envelopes, TotalDocuments is 40 and
	/// TotalEnvelopes is 6. The two counts run as separate database queries.
	/// </summary>
	[HttpPost("date")]
	[RequirePermission(Permissions.GetInstanceDashboard, true)]
	public async Task<InstanceTotalDocumentsResponse> GetInstanceTotalDocuments(DateRangeFilterModel dateRange)
	{
		var query = documentRepository.SelectByCreationDateQuery(dateRange.StartDateUtc, dateRange.EndDateUtc);
		var totalDocs = await query.CountAsync();

		var totalEnvelopes = await query
			.Where(d => d.IsEnvelope).CountAsync();

		return new InstanceTotalDocumentsResponse()
		{
			TotalDocuments = totalDocs,
			TotalEnvelopes = totalEnvelopes
		};
	}

	/// <summary>
	/// EditDocumentInformations is checked on the loaded document before
	/// UpdateDocumentInformationAsync applies the request.
	/// </summary>
	[HttpPut("{id}")]
	public async Task UpdateDocumentInformations(Guid id, UpdateDocumentInformationsRequest request)
	{
		var document = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, document, Permissions.EditDocumentInformations);

		await documentService.UpdateDocumentInformationAsync(document, request);
	}

	[HttpPost("expiration-jobs")]
	[RequirePermission(Permissions.ScheduleBatchExpirationDocumentsJob, true)]
	public async Task ScheduleExpirationJob(ScheduleExpireDocumentsRequest request)
	{
		await documentService.ScheduleExpireDocumentsJobAsync(request);
	}

	/// <summary>
	/// No document is loaded and no permission call is made here. The request goes straight to
	/// SelectDocumentPendingFlowActionsAsync.
	/// </summary>
	[HttpPost("pending-actions")]
	public async Task<DocumentPendingFlowActionsResponse> DocumentPendingFlowActions(DocumentPendingFlowActionsRequest request)
	{
		return await documentService.SelectDocumentPendingFlowActionsAsync(request);
	}

	/// <summary>
	/// Removing a participant's signature is guarded by EditSigningFlow.
	/// </summary>
	[HttpPost("{id}/participant-signature-removal")]
	public async Task ParticipantSignatureRemovalRequest(Guid id, RemoveParticipantSignatureRequest request)
	{
		var doc = await documentRepository.SelectByIdAsync(id);

		await authService.RequirePermissionAsync(User, doc, Permissions.EditSigningFlow);

		await documentService.RemoveParticipantSignatureAsync(doc, request);
	}

	/// <summary>
	/// ScheduleNotarization is called without await, after the EditSigningFlow check has been
	/// awaited.
	/// </summary>
	[HttpPost("{id}/notarization")]
	public async Task ScheduleNotarization(Guid id)
	{
		var doc = await documentRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, doc, Permissions.EditSigningFlow);
		documentService.ScheduleNotarization(doc);
	}

	[AllowAnonymous]
	[HttpGet("access-validation-type/{key}")]
	public async Task<DocumentAccessValidationTypeModel> GetDocumentAccessValidationTypeAsync(string key)
	{
		return await documentService.GetDocumentAccessValidationTypeForKeyAsync(key, RemoteIpAddress);
	}

	/// <summary>
	/// Rate-limited per IP. accessCode is null when omitted and goes to the service with the key
	/// and the caller's address.
	/// </summary>
	[AllowAnonymous]
	[HttpGet("keys/{key}/signature/ticket")]
	[EnableRateLimiting("FixedRequestsWindowPerIP")]
	public async Task<DocumentAccessTicketResponse> GetDocumentAccessValidationTicketAsync(string key, string accessCode = null)
	{
		return await documentService.GenerateDocumentInfoAccessTicketForAccessCodeAsync(key, accessCode, RemoteIpAddress);
	}
}
