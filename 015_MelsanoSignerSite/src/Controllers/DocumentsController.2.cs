/*
 * Serves the HTTP API for documents: reading, creating, editing, moving, deleting, signing,
 * approving and refusing them, plus their files, attachments, marks, events and meetings. Most
 * authenticated endpoints follow one pattern: load the entity through a repository, check a named
 * permission for the caller through the authorization service, then hand the entity to
 * DocumentService or another service that does the work. Anonymous endpoints identify a document
 * by a key or ticket string and pass the caller's remote IP address to the service. File access
 * takes two requests: one endpoint returns a TicketModel whose Location the service builds, and a
 * second endpoint marked AuthorizeByAccessTicket streams the bytes. Restore work is queued on a
 * job scheduler, and only the job id is returned.
 */
using System.Net.Mime;
using HtmlAgilityPack;
using Melsano.Commons.BlobStorage;
using Melsano.Pki.Cades;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Approval;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.SwaggerExamples;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Swashbuckle.AspNetCore.Filters;
using Microsoft.AspNetCore.RateLimiting;
using Melsano.Signer.Site.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Melsano.Signer.Api.Refusal;
using Melsano.Spa.Engine.Classes;
using Melsano.Scanner.Api.Documents;
using Microsoft.EntityFrameworkCore;
using Hangfire;
using Hangfire.Common;
using Melsano.Signer.Api.Scan;
using Microsoft.AspNetCore.Http.Features;
using System.Security.Principal;

namespace Melsano.Signer.Site.Controllers
{
    /// <summary>
    /// Because of ApiController, complex action parameters with no binding attribute bind from the
    /// JSON body and simple ones from the route or query string, and a failed model validation is
    /// answered with 400 before any action code runs. Routes here are relative to api/documents
    /// unless they begin with a slash, which replaces the prefix entirely.
    /// </summary>
    [ApiController]
    [Route("api/documents")]
    public class DocumentsController : BusinessController
    {
        /// <summary>
        /// Every collaborator is injected once and held in a readonly field; the controller keeps
        /// no mutable fields of its own, so all per-request state lives in the services, the
        /// repositories and the request itself.
        /// </summary>
        private readonly ModelConverter mc;
        private readonly IAuthorizationService authService;
        private readonly DocumentRepository documentRepository;
        private readonly DocumentUserRepository documentUserRepository;
        private readonly AttachmentRepository attachmentRepository;
        private readonly AttachmentService attachmentService;
        private readonly DocumentService documentService;
        private readonly DocumentFileRepository documentFileRepository;
        private readonly ElectronicSignatureAuthenticationService electronicSignatureAuthenticationService;
        private readonly ApproverService approverService;
        private readonly DocumentMarkRepository documentMarkRepository;
        private readonly DocumentMarkService documentMarkService;
        private readonly ScanService scanService;
        private readonly DocumentGenerationRepository documentGenerationRepository;
        private readonly BlobStorage blobStorage;
        private readonly FlowActionService flowActionService;
        private readonly BusinessService business;
        private readonly ExceptionBuilder exception;
        private readonly MeetingService meetingService;
        private readonly IUploadService uploadService;
        private readonly TemplateRepository templateRepository;
        private readonly IJobScheduler jobScheduler;

        /// <summary>
        /// Two BusinessService parameters arrive: businessService goes to the base controller,
        /// while business is stored here and read only for CurrentAgent in the restore endpoints.
        /// </summary>
        public DocumentsController(
            BusinessService businessService,
            DocumentRepository documentRepository,
            DocumentUserRepository documentUserRepository,
            AttachmentRepository attachmentRepository,
            AttachmentService attachmentService,
            DocumentService documentService,
            ModelConverter mc,
            IAuthorizationService authService,
            DocumentFileRepository documentFileRepository,
            ElectronicSignatureAuthenticationService electronicSignatureAuthenticationService,
            ApproverService approverService,
            DocumentMarkRepository documentMarkRepository,
            DocumentMarkService documentMarkService,
            ScanService scanService,
            DocumentGenerationRepository documentGenerationRepository,
            BlobStorage blobStorage,
            FlowActionService flowActionService,
            BusinessService business,
            ExceptionBuilder exception,
            MeetingService meetingService,
            IUploadService uploadService,
            TemplateRepository templateRepository,
            IJobScheduler jobScheduler) : base(businessService)
        {
            this.mc = mc;
            this.authService = authService;
            this.documentRepository = documentRepository;
            this.documentUserRepository = documentUserRepository;
            this.attachmentRepository = attachmentRepository;
            this.attachmentService = attachmentService;
            this.documentService = documentService;
            this.documentFileRepository = documentFileRepository;
            this.electronicSignatureAuthenticationService = electronicSignatureAuthenticationService;
            this.approverService = approverService;
            this.documentMarkRepository = documentMarkRepository;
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
        /// Loading and access both happen inside the service, which receives the id and the
        /// caller's claims principal; there is no repository call or permission check in the
        /// controller for this route.
        /// </summary>
        [HttpGet("{id}")]
        [DocumentedApi]

        public async Task<DocumentModel> Get(Guid id)
        {
            return await documentService.GetDocumentModelByIdAsync(id, User);
        }

        /// <summary>
        /// The entity is loaded first and then handed, together with User, to the service that
        /// builds the import data model.
        /// </summary>
        [HttpGet("{id}/import-data")]
        public async Task<DocumentImportDataModel> GetImportData(Guid id)
        {
            var document = await documentRepository.SelectByIdAsync(id);

            return await documentService.GetImportDataModelAsync(document, User);
        }

        /// <summary>
        /// ViewDetails is checked before any URL is produced. The embedded URL is derived from the
        /// public URL returned by the service, so both fields of the response refer to the same
        /// action.
        /// </summary>
        [HttpPost("{id}/action-url")]
        [DocumentedApi]

        public async Task<ActionUrlResponse> GetActionUrl(Guid id, ActionUrlRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            var url = await flowActionService.GetPublicActionUrlAsync(doc, request);

            return new ActionUrlResponse
            {
                Url = url,
                EmbedUrl = flowActionService.GetEmbeddedActionUrl(url)
            };
        }

        /// <summary>
        /// Changing the flow requires EditFlow on the loaded document; the service returns the edit
        /// result as the response body.
        /// </summary>
        [HttpPost("{id}/flow")]
        [DocumentedApi]
        
        public async Task<DocumentFlowEditResponse> EditFlow(Guid id, DocumentFlowEditRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.EditFlow);

            return await documentService.EditFlowAsync(doc, request);
        }

        /// <summary>
        /// Editing the notified e-mail list is guarded by the same EditFlow permission as editing
        /// the flow itself, so any caller who can do one can also do the other.
        /// </summary>
        [HttpPut("{id}/notified-emails")]
        [DocumentedApi]
        public async Task EditNotifiedEmails(Guid id, DocumentNotifiedEmailsEditRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.EditFlow);

            await documentService.EditNotifiedEmailsAsync(doc, request);
        }

        /// <summary>
        /// FromQuery binds the properties of DocumentListParameters from the query string;
        /// filtering, paging and the visibility rules for the caller are left to the service, which
        /// receives User.
        /// </summary>
        [HttpGet()]
        [DocumentedApi]

        public async Task<PaginatedSearchResponse<DocumentListModel>> List([FromQuery] DocumentListParameters searchParams)
        {
            return await documentService.ListAsync(searchParams, User);
        }

        /// <summary>
        /// The list is scoped to the current user's id only; the paging values come from the query
        /// string.
        /// </summary>
        [HttpGet("recent")]
        public async Task<PaginatedSearchResponse<DocumentListModel>> GetUserRecentDocuments([FromQuery] PaginatedSearchParams searchParams)
        {
            var user = BusinessService.UserAgent();

            return await documentUserRepository.SelectRecentPaginatedByUserAsync(user.Id, searchParams);
        }

        /// <summary>
        /// The repository returns the page of DocumentUser rows and a total together as a tuple.
        /// Each row is converted with the caller's id as a second argument to ToModel; n defaults
        /// to 10 and is forwarded unchanged to the repository.
        /// </summary>
        [HttpGet("recent/pending")]
        public async Task<DocumentRecentResponse> GetUserRecentPendingDocuments([FromQuery] DocumentRecentPendingParameters searchParams, int n = 10)
        {
            var user = BusinessService.UserAgent();

            var (documents, total) = await documentUserRepository.SelectRecentPendingByUserAsync(user.Id, searchParams, n);

            return new DocumentRecentResponse
            {
                Documents = documents.ConvertAll(du => mc.ToModel(du, user.Id)),
                Total = total
            };
        }

        /// <summary>
        /// Returns the count model straight from the repository, scoped to the current user's id.
        /// </summary>
        [HttpGet("recent/pending/count")]
        public async Task<DocumentRecentCountResponse> CountRecentPendingDocuments()
        {
            var user = BusinessService.UserAgent();

            return await documentUserRepository.CountRecentPendingByUserAsync(user.Id);
        }

        /// <summary>
        /// SwaggerRequestExample attaches a sample request body to the generated API description
        /// only. This version returns just the Results list from the create response, while
        /// CreateV2 below returns the whole response object.
        /// </summary>
        [HttpPost()]
        [SwaggerRequestExample(
            typeof(CreateDocumentRequest),
            typeof(CreateDocumentRequestExample)
        )]
        [DocumentedApi]
        
        public async Task<List<CreateDocumentResult>> Create(CreateDocumentRequest request)
        {
            var response = await documentService.CreateAsync(request, User);

            return response.Results;
        }

        /// <summary>
        /// AddAttachment is checked against the parent document before the attachment service sees
        /// the request.
        /// </summary>
        [HttpPost("{id}/attachments")]
        public async Task<CreateAttachmentsResponse> CreateAttachment(Guid id, CreateAttachmentsRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.AddAttachment);

            return await attachmentService.CreateAsync(doc, request);
        }

        /// <summary>
        /// The leading slash makes this POST /api/v2/documents, outside the controller prefix. It
        /// calls the same CreateAsync as Create, but returns the full CreateDocumentsResponse
        /// instead of only its Results.
        /// </summary>
        [HttpPost(), Route("/api/v2/documents")]
        public async Task<CreateDocumentsResponse> CreateV2(CreateDocumentRequest request)
        {
            return await documentService.CreateAsync(request, User);
        }

        /// <summary>
        /// The service creates the generation record from the request and User; the entity is
        /// converted to its API model before it is returned.
        /// </summary>
        [HttpPost("generation")]
        public async Task<DocumentGenerationModel> Generate(GenerateDocumentsRequest request)
        {
            var gen = await documentService.CreateDocumentGenerationAsync(request, User);

            return mc.ToModel(gen);
        }

        /// <summary>
        /// The whole batch and the caller are passed to the service, which returns the batch
        /// response as is.
        /// </summary>
        [HttpPost("import")]
        public async Task<ImportDocumentBatchResponse> ImportDocumentsAsync(ImportDocumentBatchRequest request)
        {
            return await documentService.ImportDocumentsAsync(request, User);
        }

        /// <summary>
        /// requireFilename defaults to false and templateId to null when absent from the query
        /// string; both are forwarded unchanged with the uploaded file model.
        /// </summary>
        [HttpPost("generation/file")]
        public async Task<DocumentGenerationValidationModel> ValidateGenerateFile(UploadModel request, [FromQuery] bool requireFilename = false, [FromQuery] Guid? templateId = null)
        {
            return await documentService.ValidateGenerationFileAsync(request, requireFilename, templateId);
        }

        /// <summary>
        /// Looks up the generation by id and converts it to its API model, the same conversion used
        /// by Generate.
        /// </summary>
        [HttpGet("generation/{id}")]
        public async Task<DocumentGenerationModel> GetGeneration(Guid id)
        {
            var gen = await documentGenerationRepository.SelectByIdAsync(id);

            return mc.ToModel(gen);
        }

        /// <summary>
        /// The ExportCsv check runs only when a templateId is supplied; without one the template
        /// stays null and no template permission is checked. The filename goes through
        /// RemoveFileExtension before it reaches the service, and the resulting TicketModel is
        /// returned as is.
        /// </summary>
        [HttpGet("csv-template/link")]
        public async Task<TicketModel> GenerateCsvTemplate([FromQuery] string id, [FromQuery] string filename, [FromQuery] Guid? templateId)
        {
            Template? template = null;
            if (templateId != null)
            {
                template = await templateRepository.SelectByIdAsync(templateId.Value);
                await authService.RequirePermissionAsync(User, template, Permissions.ExportCsv);
            }

            return await documentService.GenerateCsvTemplateAsync(id, filename.RemoveFileExtension(), template);
        }

        /// <summary>
        /// Reads the CSV from the Temp blob folder by id and always appends .csv to the filename
        /// from the query string, so filename=template downloads as template.csv. Passing a
        /// download name makes the response an attachment rather than inline content.
        /// </summary>
        [HttpGet("csv-template/{id}")]
        [AuthorizeByAccessTicket]
        public async Task<IActionResult> CsvTemplate(Guid id, [FromQuery] string filename)
        {
            var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, id);

            return File(stream, "text/csv", filename + ".csv");
        }

        /// <summary>
        /// AddFile is checked first; the created file entities are reduced to their ids, in the
        /// order the service returned them.
        /// </summary>
        [HttpPost("{id}/files")]
        public async Task<List<Guid>> PostFiles(Guid id, PostDocumentFilesRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.AddFile);

            var list = await documentService.CreateFilesAsync(doc, request, User);

            return list.ConvertAll(d => d.Id);
        }

        /// <summary>
        /// The document is loaded here, and the caller's principal goes with it to the service that
        /// deletes it; the controller itself checks no permission for this route.
        /// </summary>
        [HttpDelete("{id}")]
        [DocumentedApi]
        
        public async Task Delete(Guid id)
        {
            var doc = await documentRepository.SelectByIdAsync(id);
            await documentService.DeleteDocumentAsync(doc, User);
        }

        /// <summary>
        /// Cancel permission is checked before the service runs, and only the Reason from the
        /// request body is forwarded.
        /// </summary>
        [HttpPost("{id}/cancellation")]
        [DocumentedApi]
        
        public async Task Cancel(Guid id, CancelDocumentRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, doc, Permissions.Cancel);
            await documentService.CancelAsync(doc, request.Reason);
        }

        /// <summary>
        /// Permission is checked against the document that owns the attachment, not the attachment
        /// itself, so rights follow the parent document.
        /// </summary>
        [HttpDelete("attachments/{id}")]
        public async Task DeleteAttachment(Guid id)
        {
            var attachment = await attachmentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, attachment.Document, Permissions.DeleteAttachment);

            await attachmentService.DeleteAsync(attachment);
        }

        /// <summary>
        /// As with deletion, UpdateAttachment is checked on the owning document before the edit
        /// model is applied.
        /// </summary>
        [HttpPut("attachments/{id}")]
        public async Task EditAttachment(Guid id, AttachmentEditModel request)
        {
            var attachment = await attachmentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, attachment.Document, Permissions.UpdateAttachment);

            await attachmentService.EditAsync(attachment, request);
        }

        /// <summary>
        /// Returns one BatchItemResultModel per item, so a caller can see which ids succeeded;
        /// per-item access decisions are left to the service, which receives User.
        /// </summary>
        [HttpPost("batch/delete")]
        public async Task<List<BatchItemResultModel>> DeleteBatch(List<Guid> ids)
        {
            return await documentService.DeleteDocumentBatchAsync(ids, User);
        }

        /// <summary>
        /// MoveToFolder loads the document with both repository flags set to false, checks Move,
        /// and then passes the request and User to the service.
        /// </summary>
        [HttpPost("{id}/folder")]
        [DocumentedApi]
        
        public async Task MoveToFolder(Guid id, MoveDocumentRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id, false, false);
            await authService.RequirePermissionAsync(User, doc, Permissions.Move);

            await documentService.MoveToFolderAsync(doc, request, User);
        }

        /// <summary>
        /// Batch moves skip the single-document load and permission check; the whole request and
        /// the caller go to the service, which reports results item by item.
        /// </summary>
        [HttpPost("batch/folder")]
        [DocumentedApi]
        
        public async Task<List<BatchItemResultModel>> MoveBatch(MoveDocumentBatchRequest request)
        {
            return await documentService.MoveBatchToFolderAsync(request, User);
        }

        /// <summary>
        /// AllowAnonymous lifts the controller's authentication requirement, and no User is passed
        /// on, so everything that identifies the approvals must travel in the request body.
        /// </summary>
        [HttpPost("batch/approval")]
        [AllowAnonymous]
        public async Task<List<BatchItemResultModel>> ApproveBatch(BatchApprovalRequest request)
        {
            return await documentService.ApproveBatchAsync(request);
        }

        /// <summary>
        /// Same shape as ApproveBatch: anonymous, with no principal forwarded and one result per
        /// item.
        /// </summary>
        [HttpPost("batch/refusal")]
        [AllowAnonymous]
        public async Task<List<BatchItemResultModel>> RefuseBatch(BatchRefusalRequest request)
        {
            return await documentService.RefuseBatchAsync(request);
        }

        /// <summary>
        /// First step of certificate signing for an authenticated caller: the service takes the
        /// route id and request and returns what the client needs to produce the signature, which
        /// is then posted to CompleteSignature.
        /// </summary>
        [HttpPost("{id}/signature/certificate")]
        public async Task<StartSignatureResponse> StartSignature(Guid id, StartSignatureRequest request)
        {
            var response = await documentService.StartDocumentSignatureAsync(id, request);

            return response;
        }

        /// <summary>
        /// Second step of certificate signing. The third argument is false here and true in the
        /// key-based public variant below, which is the only difference between the two calls.
        /// </summary>
        [HttpPost("{id}/signature")]
        public async Task<CompleteSignatureResponse> CompleteSignature(Guid id, CompleteSignatureRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            var response = await documentService.CompleteDocumentSignatureAsync(doc, request, false);

            return response;
        }

        /// <summary>
        /// Fast signature is a start/complete pair like certificate signing, but neither step
        /// carries a document id in the route; the request and User identify what is signed.
        /// </summary>
        [HttpPost("fast-signature/certificate")]
        public async Task<StartSignatureResponse> StartFastSignature(StartFastSignatureRequest request)
        {
            var response = await documentService.StartFastSignatureAsync(request, User);

            return response;
        }

        /// <summary>
        /// Completes the fast signature begun by StartFastSignature; the response comes straight
        /// from the service.
        /// </summary>
        [HttpPost("fast-signature")]
        public async Task<CompleteFastSignatureResponse> CompleteFastSignature(CompleteFastSignatureRequest request)
        {
            var response = await documentService.CompleteFastSignatureAsync(request, User);

            return response;
        }

        /// <summary>
        /// The HSM form of fast signature takes one request and returns a response without a
        /// separate start step in this controller.
        /// </summary>
        [HttpPost("fast-signature/hsm")]
        public async Task<HsmFastSignatureResponse> HsmFastSignature(HsmFastSignatureRequest request)
        {
            var response = await documentService.HsmFastSignatureAsync(request, User);

            return response;
        }

        /// <summary>
        /// The TSP form of fast signature also takes one request, and its response type is the same
        /// one that CompleteFastSignature returns.
        /// </summary>
        [HttpPost("fast-signature/tsp")]
        public async Task<CompleteFastSignatureResponse> TspFastSignature(TspFastSignatureRequest request)
        {
            var response = await documentService.TspFastSignatureAsync(request, User);

            return response;
        }

        /// <summary>
        /// The remote IP address is forwarded with the request so the service can record or use
        /// where the signature came from.
        /// </summary>
        [HttpPost("{id}/electronic-signature")]
        public async Task ElectronicSignature(Guid id, ElectronicSignatureRequest request)
        {
            await documentService.ElectronicSignatureAsync(id, request, RemoteIpAddress);
        }

        /// <summary>
        /// HsmSignature loads the document with the repository flags false and true, then lets the
        /// service perform the signature.
        /// </summary>
        [HttpPost("{id}/hsm-signature")]
        public async Task<HsmSignatureResponse> HsmSignature(Guid id, HsmSignatureRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id, false, true);
            var response = await documentService.HsmSignatureAsync(doc, request);

            return response;
        }

        [HttpPost("{id}/approval")]
        public async Task Approval(Guid id, ApprovalRequest request)
        {
            // The current user is read once and used both to validate the request and as the
            // approver.
            var user = BusinessService.UserAgent();

            var doc = await documentRepository.SelectByIdAsync(id);

            // Validation runs before approval and returns the flow action that the approval then
            // acts on, so ApproveAsync receives a resolved action rather than the raw id from the
            // request.
            var flowAction = approverService.ValidateApprovalRequest(doc, request.FlowActionId, user);

            // The signature initials positions and image from the request are forwarded; the last
            // argument is false for this authenticated route.
            await documentService.ApproveAsync(doc, flowAction, user, request.SignatureInitialsPositions, request.InitialsImage, false);
        }

        /// <summary>
        /// Loads a scan session by its own id; no document is involved at this step.
        /// </summary>
        [HttpGet("scan-session/{scanSessionId}")]
        public async Task<LoadScanSessionResponse> LoadScanSession(Guid scanSessionId)
        {
            var response = await scanService.LoadScanSessionAsync(scanSessionId);

            return response;
        }

        /// <summary>
        /// Documents not marked as scanned are answered with Success false and never reach the scan
        /// service. Scanned ones are looked up by doc.Key, not by the route id.
        /// </summary>
        [HttpGet("{id}/scan-info")]
        public async Task<DocumentLookupResponse> ScannedDocumentInfo(Guid id)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            if (!doc.IsScanned)
            {
                return new DocumentLookupResponse { Success = false };
            }

            return await scanService.GetScannedDocumentInfoAsync(doc.Key);
        }

        /// <summary>
        /// Returns the redirect URL built by the scan service from the relative return URL and the
        /// multifile flag; the client is expected to navigate to it.
        /// </summary>
        [HttpPost("create-scan-session")]
        public async Task<string> CreateScanSession(CreateScanSessionRequest request)
        {
            var redirectUrl = await scanService.CreateScanSessionAsync(request.RelativeReturnUrl, request.Multifile);

            return redirectUrl;
        }

        /// <summary>
        /// Signature details are resolved by id and User in the service; the model is returned as
        /// is.
        /// </summary>
        [HttpGet("{id}/signatures-details")]
        [DocumentedApi]
        
        public async Task<DocumentSignaturesInfoModel> GetSignaturesDetails(Guid id)
        {
            var documentSignaturesInfo = await documentService.GetSignaturesInfoAsync(id, User);

            return documentSignaturesInfo;
        }

        /// <summary>
        /// SelectSimpleSubscriptionByIdAsync loads the document, ViewDetails is checked, and the
        /// service turns the ticket type, caller, preview flag and IP into the Location string of a
        /// download ticket.
        /// </summary>
        [HttpGet("{id}/ticket")]
        [DocumentedApi]
        
        public async Task<TicketModel> GetTicket(Guid id, DocumentTicketType type, bool preview = false)
        {
            var doc = await documentRepository.SelectSimpleSubscriptionByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            return new TicketModel { Location = await documentService.GenerateDocumentDownloadTicketAsync(doc, type, User, preview, RemoteIpAddress) };
        }

        /// <summary>
        /// Version 2 of the ticket route lives outside the controller prefix and adds the file name
        /// the download will carry, computed from the document and ticket type.
        /// </summary>
        [HttpGet("/api/v2/documents/{id}/ticket")]
        public async Task<TicketFileModel> GetTicketV2(Guid id, DocumentTicketType type, bool preview = false)
        {
            var doc = await documentRepository.SelectSimpleSubscriptionByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            return new TicketFileModel
            {
                Location = await documentService.GenerateDocumentDownloadTicketAsync(doc, type, User, preview, RemoteIpAddress),
                Filename = documentService.GetDocumentFileName(doc, type)
            };
        }

        [HttpGet("attachments/{id}/ticket")]
        public async Task<TicketModel> GetAttachmentTicket(Guid id, bool preview = false)
        {
            var att = await attachmentRepository.SelectByIdAsync(id);

            // Private attachments need DownloadPrivateAttachment and public ones
            // DownloadPublicAttachment; both are checked against the owning document.
            var perm = att.IsPrivate ? Permissions.DownloadPrivateAttachment : Permissions.DownloadPublicAttachment;

            await authService.RequirePermissionAsync(User, att.Document, perm);

            // The third argument is null because this authenticated route has no external ticket;
            // the key-based variant below passes one.
            return new TicketModel { Location = await attachmentService.GenerateDownloadTicketAsync(att, RemoteIpAddress, null, preview) };
        }

        /// <summary>
        /// The envelope part is looked up by id and type first, and its DocumentId then loads the
        /// document whose ViewDetails permission gates the ticket.
        /// </summary>
        [HttpGet("envelopes/files/{fileId}/ticket")]
        public async Task<TicketModel> GetEnvelopeDocumentFile(Guid fileId, bool? preview)
        {
            var file = await documentFileRepository.SelectByIdAndTypeAsync(fileId, DocumentFileTypes.EnvelopePart);

            var doc = await documentRepository.SelectSimpleByIdAsync(file.DocumentId);

            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            // printVersion is fixed to false for envelope parts; preview is forwarded as given,
            // including null.
            return new TicketModel { Location = await documentService.GenerateDocumentFileDownloadTicketAsync(file, false, RemoteIpAddress, preview) };
        }

        /// <summary>
        /// ViewDetails is checked on the document before streaming; the helper is called without
        /// preview, so the response carries a file name and downloads as an attachment.
        /// </summary>
        [HttpGet("{id}/content")]
        [DocumentedApi]
        
        public async Task<FileStreamResult> GetContent(Guid id, DocumentDownloadTypes type)
        {
            var doc = await documentRepository.SelectSimpleSubscriptionByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            // The cast holds because the helper builds its result with File(Stream, ...), which
            // produces a FileStreamResult.
            return (FileStreamResult)await getFileOrPreviewAsync(id, type);

        }

        /// <summary>
        /// Same permission check as GetContent, but the file is returned inside a JSON model rather
        /// than as a stream.
        /// </summary>
        [HttpGet("{id}/content-b64")]
        [DocumentedApi]
        
        public async Task<DocumentContentModel> GetContentB64(Guid id, DocumentDownloadTypes type)
        {
            var doc = await documentRepository.SelectSimpleSubscriptionByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            var (stream, name, contentType) = await documentService.GetDocumentFileAsync(id, type);

            // The whole file is buffered into memory before returning, so memory use grows with
            // file size. The byte array serializes to JSON as a base64 string, which is why this
            // route returns a model and not a stream.
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);

                return new DocumentContentModel { Bytes = ms.ToArray(), Name = name, ContentType = contentType };
            }
        }

        /// <summary>
        /// The file is fetched by id, the document's id and the Result type together, so a file id
        /// that belongs to another document or is of another type is not resolved through this
        /// document.
        /// </summary>
        [HttpGet("{id}/ticket/files/{fileId}")]
        public async Task<TicketModel> GetFileTicket(Guid id, Guid fileId, bool printVersion, bool? preview)
        {
            var doc = await documentRepository.SelectSimpleByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            var file = await documentFileRepository.SelectByIdDocumentTypeAsync(fileId, doc.Id, DocumentFileTypes.Result);

            return new TicketModel { Location = await documentService.GenerateDocumentFileDownloadTicketAsync(file, printVersion, RemoteIpAddress, preview) };
        }

        /// <summary>
        /// Shared by the document download routes and GetContent. Without preview, File gets a
        /// download name and the response is sent as an attachment with that name; with preview the
        /// name is dropped so the browser can show the content inline. isFile is forwarded to the
        /// service, and the files/ routes set it to true.
        /// </summary>
        private async Task<IActionResult> getFileOrPreviewAsync(Guid id, DocumentDownloadTypes type, bool preview = false, bool isFile = false)
        {
            var (stream, name, contentType) = await documentService.GetDocumentFileAsync(id, type, isFile);

            return preview
                ? File(stream, contentType)
                : File(stream, contentType, name);
        }

        /// <summary>
        /// Attachment counterpart of getFileOrPreviewAsync: the same name-or-no-name rule decides
        /// between download and inline preview.
        /// </summary>
        private async Task<IActionResult> getAttachmentOrPreviewAsync(Guid id, bool preview = false)
        {
            var (stream, name, contentType) = await attachmentService.GetFileAsync(id);

            return preview
                ? File(stream, contentType)
                : File(stream, contentType, name);
        }

        /// <summary>
        /// Events are read by doc.Id after the document has loaded and passed the ViewDetails
        /// check.
        /// </summary>
        [HttpGet("{id}/events")]
        public async Task<List<DocumentEventModel>> GetEvents(Guid id)
        {
            var doc = await documentRepository.SelectSimpleByIdAsync(id);

            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            var events = await documentService.GetDocumentEventsAsync(doc.Id);

            return events;
        }

        /// <summary>
        /// The event is addressed by the document id and an integer event id; ViewDetails on the
        /// document gates access to the event's details.
        /// </summary>
        [HttpGet("{id}/events/{eventId}")]
        public async Task<DocumentEventDetailsModel> GetEventDetail(Guid id, int eventId)
        {
            var doc = await documentRepository.SelectSimpleByIdAsync(id);

            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            var model = await documentService.GetDocumentEventDetailsAsync(doc.Id, eventId);

            return model;
        }

        /// <summary>
        /// The flow action id, the resend flag, the recipient type and User are forwarded to the
        /// authentication service, which sends the code and builds the response.
        /// </summary>
        [HttpPost("authentication-code")]
        public async Task<SendAuthenticationCodeResponse> SendElectronicSignatureAuthenticationCode(SendAuthenticationCodeRequest request)
        {
            var response = await electronicSignatureAuthenticationService.SendFlowActionAuthenticationCodeAsync(request.FlowActionId, request.Resend, request.RecipientType, User);

            return response;
        }

        [HttpPost("sms-authentication-code")]
        public Task<SendAuthenticationCodeResponse> SendElectronicSignatureSmsAuthenticationCode(SendAuthenticationCodeRequest request)
        {
            // Whatever recipient type the client sent is overwritten with Phone before delegating
            // to the general overload through a direct method call, so that overload's route plays
            // no part.
            request.RecipientType = RecipientType.Phone;

            return SendElectronicSignatureAuthenticationCode(request);
        }
        
        /// <summary>
        /// Starts a PIX-based authentication for the given flow action; only the flow action id is
        /// taken from the request.
        /// </summary>
        [HttpPost("pix-authentication")]
        public async Task<ElectronicSignaturePixAuthenticationResponse> GenerateElectronicSignaturePixAuthentication(ElectronicSignaturePixAuthenticationRequest request)
        {
            var response = await electronicSignatureAuthenticationService.GenerateFlowActionPixAuthenticationAsync(request.FlowActionId);

            return response;
        }

        /// <summary>
        /// Starts a biometric session for the flow action, passing the session type chosen by the
        /// client.
        /// </summary>
        [HttpPost("bio-session")]
        public async Task<ElectronicSignatureStartBioSessionResponse> GenerateElectronicSignatureBioSession(ElectronicSignatureStartBioSessionRequest request)
        {
            var response = await electronicSignatureAuthenticationService.GenerateFlowActionBioSessionAsync(request.FlowActionId, request.SessionType);

            return response;
        }

        [HttpPost("restore")]
        [RequirePermission(Permissions.Restore, doNotThrowIfMissing:true)]
        public string RestoreDocument(DocumentRestoreRequest request)
        {
            // The agent is read while the request is still running, so its Id is fixed into the
            // job arguments before the work is queued.
            var agent = business.CurrentAgent;

            // The job runs later on a background worker: only the agent id, the id list and
            // JobCancellationToken.Null travel with it, and the endpoint returns at once with the
            // job id string.
            var jobId =jobScheduler.Enqueue<IRestoreDocumentsJob>(j => j.RunAsync(agent.Id, request.Ids, JobCancellationToken.Null));

            return jobId;
        }

        [HttpPost("restore-status")]
        [RequirePermission(Permissions.RestoreStatus, doNotThrowIfMissing: true)]
        public string RestoreDocumentStatus(RestoreDocumentStatusRequest request)
        {
            var agent = business.CurrentAgent;

            // Same queueing as RestoreDocument, but it runs the status restore and also carries
            // the flag about expiration dates of expired documents.
            var jobId = jobScheduler.Enqueue<IRestoreDocumentsJob>(j => j.RunRestoreStatusAsync(agent.Id, request.Ids, request.RemoveExpirationDateForExpiredDocs, JobCancellationToken.Null));

            return jobId;
        }

        /// <summary>
        /// ViewDetails is checked before the service builds the share link from the document and
        /// the request options.
        /// </summary>
        [HttpPost("{id}/share-link")]
        public async Task<ShareLinkModel> GetShareLink(Guid id, ShareLinkRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            var shareLink = await documentService.GetShareLinkAsync(doc, request);

            return shareLink;
        }



        #region DOWNLOADS/PREVIEWS
        /// <summary>
        /// Every route in this region is authorized by an access ticket instead of a user session.
        /// Each content type comes in a download and a -preview pair that differ only in the
        /// preview flag, that is, whether a file name is attached.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("attachments/{id}/file")]
        public async Task<IActionResult> DownloadAttachment(Guid id)
        {

            return await getAttachmentOrPreviewAsync(id);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("attachments/{id}/file-preview")]
        public async Task<IActionResult> DownloadAttachmentPreview(Guid id)
        {

            return await getAttachmentOrPreviewAsync(id, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/original")]
        public async Task<IActionResult> DownloadOriginalDocument(Guid id)
        {

            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Original);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/original-preview")]
        public async Task<IActionResult> DownloadOriginalDocumentPreview(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Original, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/signatures")]
        public async Task<IActionResult> DownloadSignedDocument(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Results);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/signatures-preview")]
        public async Task<IActionResult> DownloadSignedDocumentPreview(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Results, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/printer-friendly")]
        public async Task<IActionResult> DownloadPrinterFriendlyDocument(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.PrinterFriendly);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/printer-friendly-preview")]
        public async Task<IActionResult> DownloadPrinterFriendlyDocumentPreview(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.PrinterFriendly, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/signatures-manifest")]
        public async Task<IActionResult> DownloadSignaturesManifestDocument(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.InternalSigningTags);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/signatures-manifest-preview")]
        public async Task<IActionResult> DownloadSignaturesManifestDocumentPreview(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.InternalSigningTags, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/signature-marks")]
        public async Task<IActionResult> DownloadSignatureMarksDocument(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.ResultWithSignatureMarks);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/original-with-marks")]
        public async Task<IActionResult> DownloadOriginalDocumentWithMarks(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.OriginalWithSignatureMarks);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/original-with-marks-preview")]
        public async Task<IActionResult> DownloadOriginalDocumentWithMarksPreview(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.OriginalWithSignatureMarks, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/signing-tags")]
        public async Task<IActionResult> DownloadSigningTags(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.SigningTags);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{id}/signing-tags-preview")]
        public async Task<IActionResult> DownloadSigningTagsPreview(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.SigningTags, true);
        }

        /// <summary>
        /// The files/ routes pass isFile true, so the service receives the route id with that flag
        /// set instead of treating it as a plain document id; the download type is chosen per route
        /// as in the document routes.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("files/{id}")]
        public async Task<IActionResult> DownloadFile(Guid id)
        {

            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Original, false, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("files-preview/{id}")]
        public async Task<IActionResult> DownloadFilePreview(Guid id)
        {

            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.Original, true, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("files/{id}/printer-friendly")]
        public async Task<IActionResult> DownloadFilePrinterFriendly(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.PrinterFriendly, false, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("files/{id}/printer-friendly-preview")]
        public async Task<IActionResult> DownloadFilePrinterFriendlyPreview(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.PrinterFriendly, true, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("files/{id}/signature-marks")]
        public async Task<IActionResult> DownloadFileSignatureMarks(Guid id)
        {
            return await getFileOrPreviewAsync(id, DocumentDownloadTypes.ResultWithSignatureMarks, false, true);
        }

        /// <summary>
        /// The mark image is always served without a file name, so browsers render it inline; the
        /// content type comes from the service along with the stream.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("marks/{markId}/image")]
        public async Task<IActionResult> GetImage(Guid markId)
        {
            var (stream, contentType) = await documentMarkService.GetImageAsync(markId);

            return File(stream, contentType);
        }
        #endregion

        /// <summary>
        /// Evidence is always sent with a file name, so it downloads as an attachment; data,
        /// content type and name all come from the service.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("evidences/{id}")]
        public async Task<IActionResult> GetSignatureEvidence(Guid id)
        {
            var (data, contentType, filename) = await documentService.GetSignatureEvidencesFileAsync(id);

            return File(data, contentType, filename);
        }

        /// <summary>
        /// Anonymous: the observer ticket from the query string identifies the document, and User
        /// is forwarded even though it may carry no identity.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("observer")]
        public async Task<DocumentModel> GetDocumentForObserver(string ticket)
        {
            return await documentService.RetrieveDocumentFromObserverTicketAsync(ticket, User);
        }

        /// <summary>
        /// Returns every mark of the document converted to its model; a document with no marks
        /// yields an empty list.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("{id}/marks")]
        public async Task<List<DocumentMarkModel>> GetMarks(Guid id)
        {
            var marks = await documentMarkRepository.SelectDocumentMarksAsync(id);

            return marks.ConvertAll(m => mc.ToModel(m));
        }

        /// <summary>
        /// The key identifies the document and the ticket comes from the query string;
        /// getPendingSignatureTickets defaults to false. The remote IP is forwarded to the service.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("keys/{key}")]
        public async Task<PublicActionInfoModel> GetPublicInfo(string key, [FromQuery] string ticket, [FromQuery] bool getPendingSignatureTickets = false)
        {
            return await documentService.GetPublicInfoAsync(key, ticket, getPendingSignatureTickets, RemoteIpAddress);
        }

        /// <summary>
        /// The FixedRequestsWindowPerIP rate-limiting policy applies here, so requests beyond its
        /// window for one IP are refused before the action runs.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("multi/{ticket}")]
        [EnableRateLimiting("FixedRequestsWindowPerIP")]
        public async Task<PublicMultiActionInfoModel> GetMultiDocumentPublicInfoAsync(string ticket)
        {
            return await this.documentService.GetPublicMultiInfoAsync(ticket, this.RemoteIpAddress);
        }

        /// <summary>
        /// The absolute route /s/{ticket} sits outside the api prefix; a ticket that does not parse
        /// as a Guid fails model binding. The service resolves the target URL and the response is a
        /// redirect to it.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("/s/{ticket}")]
        public async Task<IActionResult> RedirectToPublicSignature(Guid ticket)
        {
            var url = await documentService.GetPublicSignatureRedirectUrlAsync(ticket);

            return this.Redirect(url.ToString());
        }

        /// <summary>
        /// Public approval is resolved entirely from the key and the request body; the remote IP
        /// goes to the service as well.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("keys/{key}/approval")]
        public async Task ApprovePublic(string key, PublicApprovalRequest request)
        {
            await documentService.PublicApproveAsync(key, request, RemoteIpAddress);
        }

        /// <summary>
        /// The ticket is a simple string, so it binds from the query string rather than the body.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("public/action-ticket")]
        public async Task RefreshTicket(string ticket)
        {
            await this.flowActionService.RefreshTicketAsync(ticket);
        }

        /// <summary>
        /// DisableFormValueModelBinding keeps the framework from reading the form, so the body is
        /// left for uploadService to read from the raw request. The action ticket is resolved to a
        /// user first, and only that user's Subject is passed to the upload.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("/api/documents/public/action-ticket/upload")]
        [DisableFormValueModelBinding]
        public async Task<IActionResult> UploadWithActionTicket(string ticket, string actionTicket)
        {
            var user = await this.flowActionService.GetActionUserFromTicketAsync(actionTicket);
            var uploadResult = await this.uploadService.UploadAsync(this.Request, ticket, user.Subject);
            return this.Ok(uploadResult);
        }

        /// <summary>
        /// AuthorizeDocumentValidation is configured with the route key. The document is loaded
        /// with checkDocumentAccess set, and the ticket is generated with a null user but with the
        /// caller's ticket string and IP.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("keys/{key}/ticket")]
        [AuthorizeDocumentValidation(false, "key")]
        public async Task<TicketModel> GetDownloadTicket(string key, DocumentTicketType type, string ticket, bool preview = false)
        {
            var doc = await documentRepository.SelectByKeyAsync(key, RemoteIpAddress, checkDocumentAccess: true);

            return new TicketModel { Location = await documentService.GenerateDocumentDownloadTicketAsync(doc, type, null, preview, RemoteIpAddress, ticket) };
        }

        /// <summary>
        /// The file itself is looked up by its key and IP, so the ticket is built without a
        /// document load in the controller.
        /// </summary>
        [AllowAnonymous]
        [AuthorizeDocumentValidation(false, "key")]
        [Route("files/keys/{key}/ticket")]
        [HttpGet()]
        public async Task<TicketModel> GetFileDownloadTicket(string key, bool printVersion, bool? preview, string ticket)
        {
            var file = await documentFileRepository.SelectByKeyRequiredAsync(key, RemoteIpAddress);

            return new TicketModel { Location = await documentService.GenerateDocumentFileDownloadTicketAsync(file, printVersion, RemoteIpAddress, preview, ticket) };
        }

        /// <summary>
        /// The attachment is found through the document key and the IP; the ticket may be null and
        /// is forwarded as is.
        /// </summary>
        [AllowAnonymous]
        [AuthorizeDocumentValidation(false, "key")]
        [Route("keys/{key}/attachments/{id}")]
        [HttpGet()]
        public async Task<TicketModel> GetAttachmentDownloadTicket(Guid id, string key, string? ticket, bool preview = false)
        {
            var att = await attachmentService.SelectByDocumentKeyAsync(id, key, RemoteIpAddress);

            return new TicketModel { Location = await attachmentService.GenerateDownloadTicketAsync(att, RemoteIpAddress, ticket, preview) };
        }

        [AllowAnonymous]

        [Route("keys/{key}/envelope/files/{id}/ticket")]
        [HttpGet()]
        [AuthorizeDocumentValidation(false, "key")]
        public async Task<TicketModel> GetEnvelopeFileDownloadTicket(Guid id, string key, bool? preview, string ticket)
        {
            // The document comes from the key, and the envelope part comes from its own id and
            // type.
            var doc = await documentRepository.SelectByKeyAsync(key, RemoteIpAddress);

            var file = await documentFileRepository.SelectByIdAndTypeAsync(id, DocumentFileTypes.EnvelopePart);

            // Rejects a file id that exists but belongs to a different document than the key
            // names; without this check any envelope part could be reached through any valid key.
            if (file.DocumentId != doc.Id)
            {
                throw exception.Api(ErrorCodes.FileNotFoundInDocument);
            }

            return new TicketModel { Location = await documentService.GenerateDocumentFileDownloadTicketAsync(file, false, RemoteIpAddress, preview, ticket) };
        }


        /// <summary>
        /// Public start of certificate signing: the document is identified by key inside the
        /// service, and the IP is forwarded with the request.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("keys/{key}/signature/certificate")]
        public async Task<StartSignatureResponse> StartSignature(string key, PublicStartSignatureRequest request)
        {
            var response = await documentService.StartPublicDocumentSignatureAsync(key, request, RemoteIpAddress);

            return response;
        }

        /// <summary>
        /// Public completion: the document is loaded by key and IP, then completed with the third
        /// argument set to true, unlike the authenticated route, which passes false.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("keys/{key}/signature")]
        public async Task<CompleteSignatureResponse> CompleteSignature(string key, CompleteSignatureRequest request)
        {
            var doc = await documentRepository.SelectByKeyAsync(key, RemoteIpAddress);

            var response = await documentService.CompleteDocumentSignatureAsync(doc, request, true);

            return response;
        }

        /// <summary>
        /// Public code sending takes everything, including the ticket data, from the request body;
        /// no principal is involved.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("public/authentication-code")]
        public async Task<SendAuthenticationCodeResponse> SendElectronicSignatureAuthenticationCode(PublicSendAuthenticationCodeRequest request)
        {
            var response = await this.electronicSignatureAuthenticationService.PublicSendAuthenticationCodeAsync(request);
            return response;
        }

        [AllowAnonymous]
        [HttpPost("public/sms-authentication-code")]
        public Task<SendAuthenticationCodeResponse> SendElectronicSignatureSmsAuthenticationCode(PublicSendAuthenticationCodeRequest request)
        {
            // The recipient type is forced to Phone and the call goes to the public overload,
            // chosen by the PublicSendAuthenticationCodeRequest parameter type.
            request.RecipientType = RecipientType.Phone;

            return this.SendElectronicSignatureAuthenticationCode(request);
        }

        [AllowAnonymous]
        [HttpPost("public/email-authentication-code")]
        public Task<SendAuthenticationCodeResponse> SendElectronicSignatureEmailAuthenticationCode(PublicSendAuthenticationCodeRequest request)
        {
            // Same as the SMS route, but the recipient type is forced to Email before delegating.
            request.RecipientType = RecipientType.Email;

            return this.SendElectronicSignatureAuthenticationCode(request);
        }

        [AllowAnonymous]
        [HttpPost("public/pix-authentication")]
        public async Task<ElectronicSignaturePixAuthenticationResponse> PublicGenerateElectronicSignaturePixAuthentication(PublicElectronicSignaturePixAuthenticationRequest request)
        {
            // Public PIX authentication passes the whole request to the service, not just a flow
            // action id as the authenticated route does.
            var response = await this.electronicSignatureAuthenticationService.PublicGenerateFlowActionPixAuthenticationAsync(request);

            return response;
        }

        [AllowAnonymous]
        [HttpPost("public/bio-session")]
        public async Task<ElectronicSignatureStartBioSessionResponse> PublicGenerateElectronicSignatureBioSession(PublicElectronicSignatureStartBioSessionRequest request)
        {
            // The public biometric session is opened from the request's ticket and session type.
            var response = await this.electronicSignatureAuthenticationService.PublicGenerateFlowActionBioSessionAsync(request.Ticket, request.SessionType);

            return response;
        }

        [AllowAnonymous]
        [HttpPost("public/bio-session/completion")]
        public async Task<ElectronicSignatureCompleteBioSessionResponse> PublicCompleteElectronicSignatureBioSession(ElectronicSignatureCompleteBioSessionRequest request)
        {
            // Completes a biometric session from the authentication id and the completion ticket
            // carried in the request.
            var response = await this.electronicSignatureAuthenticationService.CompleteElectronicSignatureBioSessionAsync(request.AuthenticationId, request.CompleteTicket);

            return response;
        }

        [AllowAnonymous]
        [HttpPost("keys/{key}/electronic-signature")]
        public async Task ElectronicSignature(string key, PublicElectronicSignatureRequest request)
        {
            // Public electronic signature by key, with the remote IP forwarded to the service.
            await documentService.PublicElectronicSignatureAsync(key, request, RemoteIpAddress);
        }

        [AllowAnonymous]
        [DocumentedApi]
        [HttpGet("keys/{key}/signatures")]
        [AuthorizeDocumentValidation(false, "key")]
        public async Task<DocumentSignaturesInfoModel> GetSignaturesInfo(string key)
        {
            // Only the Document part of the service response is returned; the v2 route below
            // returns the whole response.
            var documentSignaturesInfo = await documentService.GetSignaturesInfoAsync(key, RemoteIpAddress);

            return documentSignaturesInfo.Document;
        }

        [AllowAnonymous]
        [HttpGet("/api/v2/documents/keys/{key}/signatures")]
        [AuthorizeDocumentValidation(false, "key")]
        public async Task<DocumentSignaturesInfoResponse> GetSignaturesInfoV2(string key, int? offset = default)
        {
            // offset is optional and defaults to null when absent; it is forwarded to the service,
            // and the full response is returned.
            var documentSignaturesInfo = await documentService.GetSignaturesInfoAsync(key, RemoteIpAddress, offset);

            return documentSignaturesInfo;
        }

        /// <summary>
        /// AuthorizeDocumentValidation is given true and no key parameter name here, since the
        /// request body rather than the route carries what is validated.
        /// </summary>
        [AllowAnonymous]
        [DocumentedApi]
        [HttpPost("validate-signatures")]
        [AuthorizeDocumentValidation(true)]
        public async Task<List<SignerModel>> GetSignaturesInfo([FromBody] SignaturesInfoRequest request)
        {
            return await documentService.GetSignaturesInfoAsync(request);
        }

        [HttpGet("{id}/refusal")]

        public async Task<RefusalModel> GetRefusal(Guid id)
        {
            // ViewDetails gates reading the refusal; the service call that builds the model is
            // synchronous.
            var doc = await documentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, doc, Permissions.ViewDetails);

            return documentService.GetRefusal(doc);
        }

        [HttpPost("{id}/refusal")]
        [DocumentedApi]
        
        public async Task Refuse(Guid id, [FromBody] RefusalRequest request)
        {
            // The document is loaded and the caller's principal is passed to the service along
            // with the refusal body.
            var doc = await documentRepository.SelectByIdAsync(id);
            await documentService.RefuseAsync(doc, User, request);
        }

        [AllowAnonymous]
        [HttpPost("keys/{key}/refusal")]
        public async Task RefusePublic(string key, PublicRefusalRequest request)
        {
            // Public refusal by key, with the remote IP forwarded.
            await documentService.PublicRefuseAsync(key, request, RemoteIpAddress);
        }

        [HttpPost("{id}/versions")]
        [DocumentedApi]
        
        public async Task AddVersion(Guid id, [FromBody] DocumentAddVersionRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            // The permission check runs before the envelope check, so a caller without AddVersion
            // never learns whether the document is an envelope.
            await authService.RequirePermissionAsync(User, doc, Permissions.AddVersion);

            // Envelopes are turned away here and must use EnvelopeAddVersion, which applies the
            // opposite rule.
            if (doc.IsEnvelope)
            {
                throw exception.Api(ErrorCodes.DocIsEnvelope);
            }

            await documentService.AddVersionAsync(doc, request);
        }

        [HttpPost("{id}/flow-restart")]
        public async Task RestartFlow(Guid id, bool enableNotifications = false)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            // FlowRestart is checked first; notifications default to off unless the query string
            // sets enableNotifications.
            await authService.RequirePermissionAsync(User, doc, Permissions.FlowRestart);

            await documentService.RestartFlowAsync(doc, enableNotifications);
        }

        [HttpPost("{id}/envelope/versions")]
        [DocumentedApi]
        
        public async Task EnvelopeAddVersion(Guid id, [FromBody] EnvelopeAddVersionRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);
            await authService.RequirePermissionAsync(User, doc, Permissions.AddVersion);

            // Mirror of AddVersion: only envelopes are accepted here, and any other document is
            // refused with DocIsNotEnvelope.
            if (!doc.IsEnvelope)
            {
                throw exception.Api(ErrorCodes.DocIsNotEnvelope);
            }

            await documentService.EnvelopeAddVersionAsync(doc, request);
        }

        [HttpGet("{id}/meetings")]
        public async Task<List<MeetingModel>> GetMeetings(Guid id)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            // Listing recordings requires GetMeetingRecording on the document; the list is fetched
            // by the route id.
            await authService.RequirePermissionAsync(User, doc, Permissions.GetMeetingRecording);

            var meeting = await this.meetingService.ListByDocumentIdAsync(id);

            return meeting;
        }

        [HttpGet("{id}/meetings/{meetingId}/ticket")]
        public async Task<TicketModel> GetMeetingDownloadTicket(Guid id, Guid meetingId)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, doc, Permissions.GetMeetingRecording);

            var meetings = await this.meetingService.ListByDocumentIdAsync(doc.Id);
            // The meeting must appear among this document's meetings, otherwise the request fails
            // with FileNotFoundInDocument. For example, if the document has meetings m1 and m2, a
            // request naming m3 is refused even though m3 may exist elsewhere.
            if (!meetings.Any(m => m.Id == meetingId))
            {
                throw exception.Api(ErrorCodes.FileNotFoundInDocument);
            }

            var ticket = await this.meetingService.GenerateDownloadTicketAsync(meetingId);

            return new TicketModel { Location = ticket };
        }

        [AuthorizeByAccessTicket]
        [HttpGet("meetings/{meetingId}/recording")]
        public async Task<IActionResult> DownloadMeeting(Guid meetingId)
        {
            // Ticket-authorized download of the recording; a file name is always set, so it
            // arrives as an attachment.
            var (stream, name, contentType) = await this.meetingService.DownloadAsync(meetingId);

            return File(stream, contentType, name);
        }

        [HttpDelete("{id}/meetings/{meetingId}")]
        public async Task DeleteMeeting(Guid id, Guid meetingId)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, doc, Permissions.DeleteMeetingRecording);

            var meetings = await this.meetingService.ListByDocumentIdAsync(doc.Id);
            // Same membership check as the download ticket: only a meeting listed for this
            // document can be deleted through it.
            if (!meetings.Any(m => m.Id == meetingId))
            {
                throw exception.Api(ErrorCodes.FileNotFoundInDocument);
            }

            await this.meetingService.DeleteAsync(meetingId);
        }

        [HttpPost("{id}/meetings")]
        public async Task<ZoomCreateMeetingResponse> CreateMeeting(Guid id)
        {
            var doc = await documentRepository.SelectByIdAsync(id);

            // AddMeeting is checked before the meeting service creates a meeting for the document
            // and returns its response.
            await authService.RequirePermissionAsync(User, doc, Permissions.AddMeeting);

            var meeting = await this.meetingService.CreateAsync(doc);

            return meeting;
        }

        [HttpPost("date")]
        [RequirePermission(Permissions.GetInstanceTotalDocuments, doNotThrowIfMissing: true)]
        public async Task<InstanceTotalDocumentsResponse> GetInstanceTotalDocuments(DateRangeFilterModel dateRange)
        {
            // The query is built once from the date range and counted twice, which means two
            // database round trips.
            var query = this.documentRepository.SelectByCreationDateQuery(dateRange.StartDateUtc, dateRange.EndDateUtc);

            var totalDocs = await query.CountAsync();

            // Envelopes are counted as a subset of the same query, so TotalEnvelopes never exceeds
            // TotalDocuments when both counts see the same data; for example, 120 documents in
            // range, 15 of them envelopes, gives 120 and 15.
            var totalEnvelopes = await query.Where(d => d.IsEnvelope).CountAsync();

            return new InstanceTotalDocumentsResponse { TotalDocuments = totalDocs, TotalEnvelopes = totalEnvelopes };
        }

        [HttpPut("{id}")]
        public async Task UpdateDocumentInformations(Guid id, UpdateDocumentInformationsRequest request)
        {
            var document = await this.documentRepository.SelectByIdAsync(id);
            // UpdateInformation is checked on the loaded document before the service applies the
            // request.
            await authService.RequirePermissionAsync(User, document, Permissions.UpdateInformation);

            await documentService.UpdateDocumentInformationAsync(document, request);
        }

        [HttpPost("expiration-jobs")]
        [RequirePermission(Permissions.ScheduleExpirationJob, doNotThrowIfMissing: true)]
        public async Task ScheduleExpirationJob(ScheduleExpireDocumentsRequest request)
        {
            // The request goes straight to the service, which schedules the expiration job.
            await this.documentService.ScheduleExpireDocumentsJobAsync(request);
        }

        [HttpPost("pending-actions")]
        public async Task<DocumentPendingFlowActionsResponse> DocumentPendingFlowActions(DocumentPendingFlowActionsRequest request)
        {
            // The request is passed whole to the service, and its response is returned as is.
            var response = await this.documentService.SelectDocumentPendingFlowActionsAsync(request);

            return response;
        }

        [HttpPost("{id}/participant-signature-removal")]
        public async Task ParticipantSignatureRemovalRequest(Guid id, RemoveParticipantSignatureRequest request)
        {
            var doc = await documentRepository.SelectByIdAsync(id);
            // Removing a participant's signature is guarded by EditFlow, like other flow edits.
            await authService.RequirePermissionAsync(User, doc, Permissions.EditFlow);
            await documentService.RemoveParticipantSignatureAsync(doc, request);
        }

        [HttpPost("{id}/notarization")]
        public async Task ScheduleNotarization(Guid id)
        {
            var doc = await documentRepository.SelectByIdAsync(id);
            // Scheduling notarization also requires EditFlow; the service call takes only the
            // document.
            await authService.RequirePermissionAsync(User, doc, Permissions.EditFlow);

            documentService.ScheduleNotarization(doc);
        }

        [AllowAnonymous]
        [HttpGet("access-validation-type/{key}")]
        public async Task<DocumentAccessValidationTypeModel> GetDocumentAccessValidationTypeAsync(string key)
        {
            // Anonymous lookup of which access validation the key requires; the IP is passed by
            // name.
            return await documentService.GetDocumentAccessValidationTypeForKeyAsync(key, ipAddress: RemoteIpAddress);
        }

        /// <summary>
        /// Rate limited per IP under the same policy as the multi-document info route. accessCode
        /// is optional and defaults to null; the key, code and IP go to the service, which
        /// generates the ticket.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("keys/{key}/signature/ticket")]
        [EnableRateLimiting("FixedRequestsWindowPerIP")]
        public async Task<DocumentAccessTicketResponse> GetDocumentAccessValidationTicketAsync(string key, string? accessCode = null)
        {
            return await this.documentService.GenerateDocumentInfoAccessTicketForAccessCodeAsync(key, accessCode, this.RemoteIpAddress);
        }
    }
}
