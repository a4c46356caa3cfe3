/*
 * Turns uploaded files into stored document attachments and serves them back.
 * BuildAttachmentsDictionaryAsync copies each upload blob into the attachments folder and maps
 * upload id to the copy's BlobInfo. The list-based CreateAsync builds entities from that map and
 * adds them to the context without saving. The request-based CreateAsync validates, creates,
 * prepares notifications, saves and only then enqueues them; DeleteAsync follows the same
 * save-then-enqueue order. Other methods edit privacy, soft-delete, load the attachments a user
 * may see, record read events and return download links or file streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business
{
    public class AttachmentService
    {
        private readonly AppDbContext dbContext;
        private readonly BlobStorage blobStorage;
        private readonly BusinessService business;
        private readonly DocumentRepository documentRepository;
        private readonly AttachmentRepository attachmentRepository;
        private readonly IFlowActionTicketProvider flowActionTicketProvider;
        private readonly IAccessTicketProvider accessTicketProvider;
        private readonly RoleAuthorizationService roleAuthService;
        private readonly FlowActionService flowActionService;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly ExceptionBuilder exception;
        private readonly FileValidatorService fileValidatorService;
        private readonly IOptions<Configuration.AppGeneralConfig> appGeneralConfig;
        private readonly ModelConverter mc;
        private readonly NotificationService notificationService;
        private readonly IJobScheduler jobScheduler;
        public AttachmentService(
            AppDbContext dbContext,
            BlobStorage blobStorage,
            BusinessService business,
            DocumentRepository documentRepository,
            AttachmentRepository attachmentRepository,
            IFlowActionTicketProvider flowActionTicketProvider,
            IAccessTicketProvider accessTicketProvider,
            RoleAuthorizationService roleAuthService,
            FlowActionService flowActionService,
            SubscriptionRepository subscriptionRepository,
            ExceptionBuilder exception,
            FileValidatorService fileValidatorService,
            IOptions<Configuration.AppGeneralConfig> appGeneralConfig,
            ModelConverter mc,
            NotificationService notificationService,
            IJobScheduler jobScheduler)
        {
            this.dbContext = dbContext;
            this.blobStorage = blobStorage;
            this.business = business;
            this.documentRepository = documentRepository;
            this.attachmentRepository = attachmentRepository;
            this.flowActionTicketProvider = flowActionTicketProvider;
            this.accessTicketProvider = accessTicketProvider;
            this.roleAuthService = roleAuthService;
            this.flowActionService = flowActionService;
            this.subscriptionRepository = subscriptionRepository;
            this.exception = exception;
            this.fileValidatorService = fileValidatorService;
            this.appGeneralConfig = appGeneralConfig;
            this.mc = mc;
            this.notificationService = notificationService;
            this.jobScheduler = jobScheduler;
        }

        /// <summary>
        /// Only an explicit true yields "-preview"; null and false both give an empty string, so
        /// the route ends in "/file" or "/file-preview".
        /// </summary>
        private string buildPreviewParameter(bool? preview)
        {
            string previewParameter = string.Empty;
            if (preview != null && preview == true)
            {
                previewParameter = "-preview";
            }
            return previewParameter;
        }


        /// <summary>
        /// Returns null, not an empty list, when attachments is null or empty. When no map is
        /// passed one is built here, which copies every blob and throws if any upload is missing.
        /// Entities are only added to the context, so the caller must call SaveChangesAsync to
        /// persist them.
        /// </summary>
        public async Task<List<CreateAttachmentResultDto>> CreateAsync(Document document, List<AttachmentUploadModel> attachments, Agent createdBy, Dictionary<string, BlobInfo> attachmentsDictionary = null)
        {
            if (attachments == null || attachments.Count < 1)
            {
                return null;
            }
            
            if (attachmentsDictionary == null)
            {
                attachmentsDictionary = await BuildAttachmentsDictionaryAsync(attachments);
            }

            List<Attachment> attachmentEntities = new List<Attachment>();
            List<CreateAttachmentResultDto> createdAttachmentsIds = new List<CreateAttachmentResultDto>();
            foreach (AttachmentUploadModel attachment in attachments)
            {
                // Every upload id must be a key of the map; a caller-supplied map lacking one
                // makes the indexer throw KeyNotFoundException.
                BlobInfo blob = attachmentsDictionary[attachment.Id];
                // The entity gets its own new id, distinct from the upload id. Size and MD5 come
                // from the stored blob rather than the client, FileStorageId is the copy's name in
                // the attachments folder, and versions start at 1.
                Attachment attachmentEntity = new Attachment
                {
                    Id = Guid.NewGuid(),
                    DocumentId = document.Id,
                    Name = attachment.DisplayName,
                    Filename = attachment.Name,
                    FileSize = blob.Length,
                    MimeType = attachment.ContentType,
                    ChecksumMd5 = blob.Checksum,
                    FileStorageId = blob.Name,
                    CreatedById = createdBy.Id,
                    CreationDate = DateTimeOffset.Now,
                    UpdateDate = DateTimeOffset.Now,
                    IsPrivate = attachment.IsPrivate,
                    IsDeleted = false,
                    Version = 1
                };

                attachmentEntities.Add(attachmentEntity);

                // One AttachmentAdded event per file; the result pairs each entity with the
                // client's upload id so the caller can match them up.
                business.AddEvent(EventTypes.AttachmentAdded, attachmentEntity, document.SubscriptionId);
                createdAttachmentsIds.Add(new CreateAttachmentResultDto { Attachment = attachmentEntity, UploadId = attachment.Id });
            }

            await dbContext.Attachments.AddRangeAsync(attachmentEntities);

            return createdAttachmentsIds;
        }

        public async Task<CreateAttachmentsResponse> CreateAsync(Document document, CreateAttachmentsRequest request)
        {
            if (request.Attachments != null)
            {
                // Validation errors are recorded under the "Attachments" property name and then
                // checked by EnsureValidModel; this is skipped when no attachments are sent.
                fileValidatorService.ValidateDocumentFiles(nameof(request.Attachments), request.Attachments);
                business.EnsureValidModel();
            }

            Agent currentAgent = business.CurrentAgent;
            var result = await CreateAsync(document, request.Attachments, currentAgent);

            // Notifications are built before saving so they are part of the same unit of work, but
            // they are queued only afterwards.
            var notifications = await notificationService.NotifyDocumentAttachmentsAddedAsync(document, currentAgent, result.ConvertAll(r => r.Attachment));

            // Saving before enqueueing means notification jobs are scheduled only once the
            // attachments are stored; if the save throws, nothing is enqueued.
            await this.dbContext.SaveChangesAsync();
            notifications.ForEach(n => jobScheduler.Enqueue(n));

            return new CreateAttachmentsResponse() { Attachments = mc.ToModel(result) };
        }

        /// <summary>
        /// Only the privacy flag changes. The event text reads, for example, "Set as private".
        /// attachment.Document must be loaded, since its SubscriptionId is read.
        /// </summary>
        public async Task EditAsync(Attachment attachment, AttachmentEditModel request)
        {
            attachment.IsPrivate = request.IsPrivate;
            attachment.UpdateDate = DateTimeOffset.Now;
            business.AddEvent(EventTypes.AttachmentEdited, attachment, attachment.Document.SubscriptionId, $"Set as {(request.IsPrivate ? "private" : "public")}");
            await this.dbContext.SaveChangesAsync();
        }


        /// <summary>
        /// Soft delete: the row stays with IsDeleted set and the stored blob is not touched here.
        /// attachment.Document must already be loaded for the event.
        /// </summary>
        public async Task DeleteAsync(Attachment attachment)
        {
            attachment.IsDeleted = true;
            attachment.UpdateDate = DateTimeOffset.Now;
            business.AddEvent(EventTypes.AttachmentRemoved, attachment, attachment.Document.SubscriptionId);

            // The document is fetched by id for the notification call, separately from the
            // navigation property used for the event.
            var document = await documentRepository.SelectByIdAsync(attachment.DocumentId);

            var notifications = await notificationService.NotifyDocumentAttachmentDeletedAsync(document, business.CurrentAgent, attachment);
            // Same order as creation: persist first, then enqueue the deletion notifications.
            await this.dbContext.SaveChangesAsync();
            notifications.ForEach(n => jobScheduler.Enqueue(n));
        }

        /// <summary>
        /// Checks each upload sequentially. Existing uploads are copied at once, while missing ones
        /// are collected so that all of them are reported in a single error rather than failing on
        /// the first.
        /// </summary>
        public async Task<Dictionary<string, BlobInfo>> BuildAttachmentsDictionaryAsync(List<AttachmentUploadModel> attachments)
        {
            var attachmentDictionary = new Dictionary<string, BlobInfo>();
            var notFoundIds = new List<FileUploadModel>();
            try
            {
                foreach (var attachment in attachments)
                {
                    var fileExists = await blobStorage.ExistsAsync(BlobStorageFolders.Uploads, attachment.Id);
                    if (fileExists)
                        attachmentDictionary[attachment.Id] = await this.GenerateBlobInfoInternalAsync(attachment);
                    else
                        notFoundIds.Add(attachment);
                }
            }
            catch
            {
                // If a copy or existence check throws, the copies already made in the attachments
                // folder are handed to a background delete job. The original exception is then
                // rethrown with its stack intact.
                var attachmentsToDelete = attachmentDictionary.Values.Select(v => v.Name);
                //delete the generated attachments 
                jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.Attachments, attachmentsToDelete, JobCancellationToken.Null));
                throw;
            }

            if (notFoundIds.Count > 0)
            {
                // Each missing upload appears as "name:id" and entries are comma-joined, e.g.
                // "a.pdf:1,b.png:2".
                string allNotFoundIds = string.Join(',', notFoundIds.Select(s => s.Name + ":" + s.Id));
                throw exception.Api(ErrorCodes.AttachmentIdNotFound, new { idsNotFound = allNotFoundIds });
            }

            return attachmentDictionary;
        }

        /// <summary>
        /// Both edit and get-file permissions load all attachments. Edit alone loads only public
        /// ones. With neither, nothing is loaded and doc's attachments are left as they were.
        /// </summary>
        public async Task LoadAttachmentsForUserAsync(ClaimsPrincipal claims, Document doc)
        {
            var permissions = this.roleAuthService.GetPermissions(claims, doc);
            var canEdit = permissions.Contains(Permissions.AttachmentEdit);
            var canGetFile = permissions.Contains(Permissions.AttachmentGetFile);
            if (canEdit && canGetFile)
            {
                await this.attachmentRepository.LoadAttachmentsAsync(doc);
            }
            else if (canEdit)
            {
                await this.attachmentRepository.LoadPublicAttachmentsAsync(doc);
            }
        }

        /// <summary>
        /// The read or preview event is saved before the link is built. The link wraps the file
        /// route, adding the "-preview" suffix when preview is true.
        /// </summary>
        public async Task<string> GenerateDownloadTicketAsync(Attachment attachment, string ipAddress, string ticket = null, bool preview = false)
        {
            var eventType = (preview) ? EventTypes.AttachmentPreview : EventTypes.AttachmentRead;

            await business.SaveEventAsync(attachment.Document, ipAddress, ticket, eventType, flowActionService, null, attachment.Id);

            var accessUrl = this.accessTicketProvider.GetDownloadLink($"/api/documents/attachments/{attachment.Id}/file{buildPreviewParameter(preview)}");

            return accessUrl;
        }

        /// <summary>
        /// The document is resolved from the access key and caller IP. The attachment is returned
        /// only if it is public and belongs to that document; otherwise Forbidden is thrown, so
        /// private attachments are never reachable this way.
        /// </summary>
        public async Task<Attachment> SelectByDocumentKeyAsync(Guid id, string key, string ipAddress)
        {

            var doc = await documentRepository.SelectByKeyAsync(
                key: key,
                ipAddress: ipAddress);

            var attachment = await attachmentRepository.SelectByIdAsync(id);

            if (attachment.IsPrivate || attachment.DocumentId != doc.Id)
                throw exception.Api(ErrorCodes.Forbidden);

            return attachment;
        }

        /// <summary>
        /// Loads the entity by id and delegates to the overload below.
        /// </summary>
        public async Task<(Stream stream, string name, string mimeType)> GetFileAsync(Guid attachmentId)
        {
            Attachment attachment = await attachmentRepository.SelectByIdAsync(attachmentId);
            return await GetFileAsync(attachment);
        }
        /// <summary>
        /// Returns the blob stream from the attachments folder together with the stored original
        /// filename and MIME type. The stream is not disposed here, so the caller must dispose it.
        /// </summary>
        public async Task<(Stream stream, string name, string mimeType)> GetFileAsync(Attachment attachment)
        {
            var name = attachment.Filename;
            var mimeType = attachment.MimeType;

            var stream = await this.blobStorage.GetStreamAsync(BlobStorageFolders.Attachments, attachment.FileStorageId);

            return (stream, name, mimeType);
        }

        /// <summary>
        /// Copies the upload under a fresh GUID in the attachments folder and leaves the original
        /// upload in place. Size and checksum are then read from the copy.
        /// </summary>
        public async Task<BlobInfo> GenerateBlobInfoInternalAsync(AttachmentUploadModel file)
        {

            string newFileId = Guid.NewGuid().ToString();
            await this.blobStorage.CopyAsync(BlobStorageFolders.Uploads, file.Id, BlobStorageFolders.Attachments, newFileId);

            var blob = await this.blobStorage.GetBlobInfoAsync(BlobStorageFolders.Attachments, newFileId);
            // A zero-length copy is rejected with InvalidUploadedFile, naming the client's file,
            // so empty files never become attachments.
            if (blob.Length == 0)
            {
                throw exception.Api(ErrorCodes.InvalidUploadedFile, new { fileName = file.Name });
            }
            
            return blob;
        }
    }
}
