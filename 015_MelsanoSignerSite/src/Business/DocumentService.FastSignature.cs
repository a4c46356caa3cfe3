using System.Security.Claims;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Fast signatures: an upload signed at once becomes a concluded document (written from the callers: the documents
/// controller's certificate start/completion, the HSM and trust service provider flows of DocumentService.HsmTspSignature/.SignatureCompletion, and
/// CompleteFastSignatureRequestDto, the shape of a single completion or of one file of a batch).
/// </summary>
public partial class DocumentService
{
    /// <summary>
    /// The certificate's first step: the upload prepared as the HSM and cloud fast signatures prepare it (its key,
    /// marks stamped) and the hash the signer's key signs; the document key rides in the signature's callback argument.
    /// </summary>
    public async Task<StartSignatureResponse> StartFastSignatureAsync(StartFastSignatureRequest request, ClaimsPrincipal claims)
    {
        await requireRootPermissionIfUserAsync(claims, Permissions.DocumentFastSign);
        var certificate = CertificateUtilities.DecodePKCertificateExternal(request.Certificate, exception);
        var user = business.UserAgent();
        var subscription = await subscriptionService.GetOrInferOrganizationAsync(request.OrganizationId);

        var (file, docKey) = await processUploadedFileAsync(request.File, subscriptionId: subscription.Id);
        var (stamped, signatureMark, _) = await setSignaturesAndAuthenticationMarksAsync(file, user, request.File);
        var callbackArgument = new SignatureCallbackArgument { FastSignatureDocumentKey = docKey, IsFirstSignature = true };

        return await signatureService.StartSignatureAsync(stamped, request.File.ContentType, certificate, user, null, signatureMark, callbackArgument,
            true, request.UserTimeZoneOffset, isAuthentication: request.IsAuthentication, attributeCertificateId: request.AttributeCertificateId,
            title: request.Title, subscription: subscription, signatureImageUpload: request.File.SignatureImage, signatureType: getDefaultFastSignatureType());
    }

    public Task<CompleteFastSignatureResponse> CompleteFastSignatureAsync(CompleteFastSignatureRequest request, ClaimsPrincipal claims)
        => CompleteFastSignatureAsync(new CompleteFastSignatureRequestDto(request), claims);

    /// <summary>
    /// The second step: the signature goes into the prepared file and the signed file becomes the document.
    /// </summary>
    public async Task<CompleteFastSignatureResponse> CompleteFastSignatureAsync(CompleteFastSignatureRequestDto request, ClaimsPrincipal claims)
    {
        await requireRootPermissionIfUserAsync(claims, Permissions.DocumentFastSign);
        var (subscription, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);

        var (response, completed) = await signatureService.CompleteSignatureAsync(request.Token, request.Signature, request.File.ContentType,
            subscription: subscription, signatureType: getDefaultFastSignatureType());
        if (!response.Success)
        {
            return new CompleteFastSignatureResponse(response);
        }

        var doc = await CreateDocFromFastSignatureAsync(completed.Content.ToMemoryStream(), request.File, subscription, folder, request.FolderId,
            request.NewFolderName, claims, new List<DocumentMarkDto>(), completed.CallbackArgument.FastSignatureDocumentKey, request.NotifiedEmails,
            request.NotifiedEmailsData, request.Title);
        enqueueNotSentNotifications(doc);

        return new CompleteFastSignatureResponse(response, doc.Id);
    }

    /// <summary>
    /// The marks the signer placed on the upload: the initials and authentication stamp are stamped on a PDF before it
    /// is signed, the first signature mark is the signature's visual representation (null without one). Gives the file
    /// to sign, that mark and every mark.
    /// </summary>
    private async Task<(MemoryStream File, DocumentMarkDto SignatureMark, List<DocumentMarkDto> Marks)> setSignaturesAndAuthenticationMarksAsync(
        MemoryStream file, User user, SignatureFileModel upload)
    {
        var signaturePositions = upload.SignaturePositions ?? (upload.SignaturePosition != null ? [upload.SignaturePosition] : null);
        var marks = await updateMarksToBeStampedAsync(null, null, user, signaturePositions, upload.SignatureInitialsPositions,
            upload.AuthenticationStampPosition, upload.InitialsImage, upload.SignatureImage);
        var signatureMark = marks.FirstOrDefault(m => m.Type == DocumentMarkType.Signature);

        if (upload.ContentType == "application/pdf")
        {
            file = await documentMarkService.StampMarksAsync(file, marks.Where(m => m.Type != DocumentMarkType.Signature).ToList(), Guid.Empty);
        }
        marks.ForEach(m => m.IsStampedOnCMS = true);
        return (file, signatureMark, marks);
    }

    /// <summary>
    /// The concluded document a fast signature makes: the upload is its original and the signed file its signed file,
    /// the signer its one completed signer holding the marks, filed in the given (or new) folder of the organization;
    /// the listed e-mails are told it is signed (the caller queues those notifications).
    /// </summary>
    private async Task<Document> CreateDocFromFastSignatureAsync(MemoryStream signedFile, FileUploadModel file, Subscription subscription, Folder folder,
        Guid? folderId, string newFolderName, ClaimsPrincipal claims, List<DocumentMarkDto> marks, string docKey,
        List<string> notifiedEmails, List<NotifiedEmailData> notifiedEmailsData, string title)
    {
        var user = business.UserAgent();
        var now = timeService.GetDateNow();

        var fileStorageId = Guid.NewGuid().ToString();
        await blobStorage.CopyAsync(BlobStorageFolders.Uploads, file.Id, BlobStorageFolders.Documents, fileStorageId);
        var blobInfo = await blobStorage.GetBlobInfoAsync(BlobStorageFolders.Documents, fileStorageId);
        var cmsStorageId = Guid.NewGuid().ToString();
        await blobStorage.PutAsync(BlobStorageFolders.CMS, cmsStorageId, signedFile.ToArray());

        var signer = new Entities.Signer
        {
            Id = Guid.NewGuid(),
            User = user,
            UserId = user.Id,
            Step = 1,
            Status = ActionStatus.Completed,
            Title = title,
            CreationDate = now,
            UpdateDate = now,
            RequiredAuthenticationToSignElectronically = new List<AuthenticationTypes>(),
        };
        marks.ForEach(m => m.FlowActionId = signer.Id);
        var doc = new Document
        {
            Id = Guid.NewGuid(),
            Name = file.DisplayName,
            Key = docKey,
            Filename = file.Name,
            FileSize = blobInfo.Length,
            MimeType = file.ContentType,
            ChecksumMd5 = blobInfo.Checksum,
            FileStorageId = blobInfo.Name,
            SignedDocument = new SignedDocument { CMSStorageId = cmsStorageId, Date = now },
            Status = DocumentStatus.Concluded,
            CreatedBy = user,
            CreatedById = user.Id,
            FolderId = folder?.Id,
            CreationDate = now,
            UpdateDate = now,
            Subscription = subscription,
            SubscriptionId = subscription.Id,
            SignatureType = getDefaultFastSignatureType(),
            FlowActions = [signer],
            DocumentMarks = marks.ConvertAll(m => m.ToDocumentMark()),
        };

        business.AddEvent(EventTypes.DocumentCreatedFromFastSignature, doc);
        var emails = buildNotifiedEmailsData(notifiedEmails, notifiedEmailsData);
        if (emails?.Count > 0)
        {
            await notificationService.CreateFastSignatureNotificationsAsync(doc, emails);
        }

        await dbContext.Documents.AddAsync(doc);
        await transactionService.CreateDocumentsAsync(new List<Document> { doc });
        await transactionService.CreateSignatureAsync(doc, signer);
        await dbContext.SaveChangesAsync();

        // Who reaches it, as for created documents: a folder the request created gets a folder-wide update.
        if (newFolderName != null && folderId == null && folder != null)
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder.Id, JobCancellationToken.Null));
        else
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsers(new List<Guid> { doc.Id }, JobCancellationToken.Null));

        return doc;
    }
}
