using Melsano.Signer.Api;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Hangfire;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Document creation in the form its callers use (create, groups, templates, generation,
    /// imports): CreateDocumentsAsync (DocumentService.CreateDocuments) under the callers' name and argument
    /// order. filesDictionary is null at every caller; scheduleExpirationJob also gates the
    /// documents-created webhook, scheduleUsersAccessJob the users' access job.
    /// </summary>
    private Task<CreateDocumentsResponse> CreateInternalAsync(CreateDocumentDetails details, List<FileUploadModel> files,
        List<XmlNamespaceModel> xmlNamespaces, Subscription subscription, Folder folder, Agent currentAgent,
        Dictionary<string, (Melsano.Commons.BlobStorage.BlobInfo, string, bool?)> filesDictionary, bool areFilesScanned,
        List<AttachmentUploadModel> attachments,
        Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> existingNotificationDict, string envelopeName,
        bool scheduleExpirationJob, UploadModel participantsDataFile, Template template,
        Dictionary<string, List<TemplateFieldValueDto>> fileFieldValuesDictionary, bool scheduleUsersAccessJob = false)
    {
        // Generation requests come as the details alone: their positioning and operator settings
        // stay unset (the data model's defaults).
        var data = details as CreateDocumentsDataModel
            ?? JsonConvert.DeserializeObject<CreateDocumentsDataModel>(JsonConvert.SerializeObject(details));

        return CreateDocumentsAsync(data, envelopeName, files, attachments, participantsDataFile, template, folder,
            xmlNamespaces, fileFieldValuesDictionary, subscription, existingNotificationDict, areFilesScanned, currentAgent,
            scheduleUsersAccessJob, scheduleExpirationJob, filesDictionary);
    }

    /// <summary>
    /// An imported (or only externally signed) document: the upload becomes its signed file and the
    /// document is concluded.
    /// </summary>
    private async Task setSignedDocumentAndConcludedStatusAsync(Document doc, string uploadId)
    {
        var cmsBlobId = Guid.NewGuid().ToString();
        await blobStorage.CopyAsync(BlobStorageFolders.Uploads, uploadId, BlobStorageFolders.CMS, cmsBlobId);

        doc.Status = DocumentStatus.Concluded;
        doc.SignedDocument.Date = DateTimeOffset.Now;
        doc.SignedDocument.CMSStorageId = cmsBlobId;
    }

    /// <summary>
    /// Who reaches the new documents: a folder created by the request gets a folder-wide access
    /// update, otherwise only the new documents are updated.
    /// </summary>
    private void enqueueUsersAccessJob(CreateDocumentDetails details, Folder folder, List<Guid> documentIds)
    {
        if (details.NewFolderName != null && details.FolderId == null && folder != null)
        {
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder.Id, JobCancellationToken.Null));
        }
        else
        {
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsers(documentIds, JobCancellationToken.Null));
        }
    }

    /// <summary>
    /// The expiration job reads the document ids from an arguments blob (ExpireDocumentJob) and
    /// runs at the expiration date.
    /// </summary>
    private async Task scheduleExpireDocumentsJobAsync(List<Guid> documentIds, DateTimeOffset expirationDate)
    {
        var argsBlobStorageId = Guid.NewGuid().ToString();
        await blobStorage.PutAsync(BlobStorageFolders.ExpireDocumentsJson, argsBlobStorageId,
            new MultipleDocumentsJobArguments { DocumentIds = documentIds }.Serialize());
        jobScheduler.Schedule<IExpireDocumentJob>(j => j.RunExpireDocumentAsync(argsBlobStorageId, JobCancellationToken.Null), expirationDate);
    }

    /// <summary>
    /// The documents-created webhook reads the document ids from the created-ids folder
    /// (WebhookEventFactory.LoadBatchDocumentsAsync).
    /// </summary>
    private async Task enqueueDocumentsCreatedWebhookJobAsync(List<Guid> documentIds, Subscription subscription)
    {
        var argsBlobStorageId = Guid.NewGuid().ToString();
        await blobStorage.PutAsync(BlobStorageFolders.DocumentsCreatedIdsJson, argsBlobStorageId,
            new MultipleDocumentsJobArguments { DocumentIds = documentIds }.Serialize());
        jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentsCreatedAsync(argsBlobStorageId, subscription.Id, JobCancellationToken.Null));
    }

    /// <summary>
    /// The signer of a scanned file, who signed it before the upload (written from its caller,
    /// CreateDocumentsAsync): the participant the file's signature names, found or created, on the
    /// flow's first step with the action already completed.
    /// </summary>
    private async Task<Entities.Signer> buildExternalSignatureSignerAsync(ParticipantUserModel participant)
    {
        var user = await userService.FindOrCreateParticipantAsync(participant);
        var now = timeService.GetDateNow();
        return new Entities.Signer
        {
            Id = Guid.NewGuid(),
            User = user,
            UserId = user.Id,
            Step = 1,
            Status = ActionStatus.Completed,
            ExternallySigned = true,
            CreationDate = now,
            UpdateDate = now,
            RequiredAuthenticationToSignElectronically = new List<AuthenticationTypes>(),
        };
    }
}
