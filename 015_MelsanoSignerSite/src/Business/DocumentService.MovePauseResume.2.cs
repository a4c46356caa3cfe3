using Hangfire;

using Melsano.Signer.Api;
using Melsano.Signer.Api.Approval;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Factories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Error;
using Melsano.Signer.Site.Integrations;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;

using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using System.Security.Claims;

using ApiDocumentStatus = Melsano.Signer.Api.DocumentStatus;
using ApiEventTypes = Melsano.Signer.Api.EventTypes;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        public async Task<List<BatchItemResultModel>> MoveBatchToFolderAsync(MoveDocumentBatchRequest request, ClaimsPrincipal claims)
        {
            // The destination is resolved once for the whole batch; when NewFolderName is given
            // without FolderId a new folder is created here, before any permission check on the
            // documents.
            var (sub, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);

            // Ids that match no document are simply absent from docs, so they get no entry in the
            // result list.
            var docs = await documentRepository.SelectByIdsAsync(request.Documents);

            var results = new List<BatchItemResultModel>();
            foreach (var doc in docs)
            {
                try
                {
                    // Each document is authorized and moved on its own; a failure is recorded in
                    // its result item and the loop continues with the next one.
                    await authService
                        .RequirePermissionAsync(claims, doc, Permissions.Documents_Move);

                    await moveAsync(sub, folder, doc);
                    results.Add(new BatchItemResultModel { Id = doc.Id, Success = true });
                }
                catch (ApiException ex)
                {
                    logger.LogTrace(ex, "API error while moving document {DocId} to sub {SubId} folder {FolderId}", doc.Id, sub.Id, folder?.Id);
                    results.Add(new BatchItemResultModel { Id = doc.Id , ErrorMessage = ex.ErrorMessage});
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error while moving document {DocId} to sub {SubId} folder {FolderId}", doc.Id, sub.Id, folder?.Id);
                    results.Add(new BatchItemResultModel { Id = doc.Id, ErrorMessage = errorLocalizer[ErrorCodes.Unknown.ToString()].ToString() });
                }
            }

            // A newly created folder gets its accesses recalculated as a whole; otherwise only the
            // documents that moved successfully are refreshed.
            if (request.NewFolderName != null && !request.FolderId.HasValue)
                jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder.Id, JobCancellationToken.Null));
            else
            {
                var ids = results
                    .Where(r => r.Success)
                    .Select(r => r.Id)
                    .ToList();
                // No job is enqueued when every move failed.
                if (ids.Any())
                {
                    // The id list is stored and passed to the job by storage id, so the enqueued
                    // job arguments stay small whatever the batch size.
                    var argsStorageId = await jsonService.SaveMultipleDocumentsJobArgumentsAsync(ids);
                    jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsersBatch(argsStorageId, JobCancellationToken.Null));
                }
            }

            return results;
        }

        public async Task<List<BatchItemResultModel>> ApproveBatchAsync(BatchApprovalRequest request)
        {
            var res = await approveBatchAsync(request.DocumentIds, request.DisableNotifications, null, request.Ticket);
            return res;
        }

        public async Task<List<BatchItemResultModel>> RefuseBatchAsync(Api.Refusal.BatchRefusalRequest request)
        {
            // Refusal shares the approval path; the non-null reason is what tells it apart from
            // approval, which passes null.
            var res = await approveBatchAsync(request.DocumentIds, request.DisableNotifications, request.Reason, request.Ticket);
            return res;
        }

        public async Task MoveToFolderAsync(Document doc, MoveDocumentRequest request, ClaimsPrincipal claims)
        {
            var (sub, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);

            await moveAsync(sub, folder, doc);

            if (request.NewFolderName != null && !request.FolderId.HasValue)
                jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder.Id, JobCancellationToken.Null));
            else
                jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsers(new List<Guid> { doc.Id }, JobCancellationToken.Null));
        }

        private async Task moveAsync(Subscription sub, Folder? folder, Document doc)
        {
            // The event is added before the ids change so its text records both the old and new
            // subscription and folder.
            business.AddEvent(ApiEventTypes.Document_Moved, doc, $"Document moved from {doc.Subscription.Id}/{doc.Folder?.Id} to {sub.Id}/{folder?.Id}");

            // A null folder moves the document to the subscription root.
            doc.FolderId = folder?.Id;
            doc.SubscriptionId = sub.Id;
            doc.UpdateDate = DateTimeOffset.Now;
            if(folder != null)
            {
                folder.UpdateDate = DateTimeOffset.Now;
            }

            // Each move saves on its own, so in a batch the earlier moves stay committed even if a
            // later one fails.
            await dbContext.SaveChangesAsync();
        }

        public async Task<(Stream, string name, string mimeType)> GetDocumentFileAsync(Guid id, Api.DocumentDownloadTypes type, bool isFile)
        {
            Document document = null;
            DocumentFile file = null;
            var isUnmodifiedOriginal = false;
            string name;
            string nameFile;
            string mimeType;
            string key;
            if (!isFile)
            {
                // Default and Stamped are the only types that skip the extra includes (both flags
                // false); every other type reads SignedDocument or related data from the loaded
                // document.
                var isPrint = type is Api.DocumentDownloadTypes.Default or Api.DocumentDownloadTypes.Stamped;
                document = await documentRepository.SelectFileByIdAsync(id, !isPrint, !isPrint);

                name = document.Name;
                nameFile = document.Filename;
                mimeType = document.MimeType;
                key = document.Key;

                // Default and Print downloads stay available for canceled, expired or refused
                // documents; every other type is blocked here. Refused documents may still be
                // downloaded when the config flag allows it.
                if (type != Api.DocumentDownloadTypes.Default && type != Api.DocumentDownloadTypes.Print)
                {
                    if (document.IsCanceled)
                        throw exception.Api(ErrorCodes.Document_Canceled);
                    if (document.IsExpired)
                        throw exception.Api(ErrorCodes.Document_Expired);

                    if (document.IsRefused && !documentDownloadConfig.EnableRefusedDocumentDownload)
                        throw exception.Api(ErrorCodes.Document_Refused);
                }
            }
            else
            {
                file = await documentFileRepository.SelectByIdAsync(id);

                name = file.Name;
                nameFile = file.Filename;
                mimeType = file.MimeType;
                key = file.Key;

                // Attached files have no signed CMS of their own, so a Signed request for a file
                // falls back to the plain default download instead of reaching the Signed case,
                // which dereferences document.
                if (type == Api.DocumentDownloadTypes.Signed)
                    type = Api.DocumentDownloadTypes.Default;
            }

            Stream stream;
            switch (type)
            {
                // Print and manifest share one path; the only difference is generateManifestOnly,
                // which changes the output name suffix and what the printer-friendly generator
                // produces. Both always return PDF.
                case Api.DocumentDownloadTypes.Print or Api.DocumentDownloadTypes.SignaturesManifest:
                    bool generateManifestOnly = type == Api.DocumentDownloadTypes.SignaturesManifest;
                    name = $"{name}-{printerFriendlyLocalizer[generateManifestOnly ? "SignaturesManifest" : "PrintVersion"]}.pdf";

                    var printerFriendlySettingsStorageId =
                        await settingService.GetValueAsync<string>(Settings.PrinterFriendlySettingsJsonStorageId, subscriptionId: document?.SubscriptionId);

                    if (!isFile)
                    {
                        if (string.IsNullOrEmpty(document.SignedDocument.CMSStorageId))
                            throw exception.Api(ErrorCodes.Document_NotSigned);

                        var streamFile = await blobStorage.GetStreamAsync(BlobStorageFolders.CMS, document.SignedDocument.CMSStorageId);

                        var printStream = await printerFriendlyHelper.GeneratePrinterFriendlyVersionAsync(
                                        streamFile, 
                                        mimeType, 
                                        key, 
                                        printerFriendlySettingsStorageId, 
                                        document,
                                        generateManifestOnly);
                        // At most one watermark is applied, in the order canceled, expired,
                        // refused, so a document that is both canceled and expired shows only the
                        // canceled mark.
                        if (document.IsCanceled)
                            printStream = markHelper.GenerateCanceledDocumentWatermark(printStream);
                        else if (document.IsExpired)
                            printStream = markHelper.GenerateExpiredDocumentWatermark(printStream);
                        else if(document.IsRefused)
                            printStream = markHelper.GenerateRefusedDocumentWatermark(printStream);
                        stream = printStream;
                    }
                    else
                    {
                        var streamFile = await blobStorage.GetStreamAsync(BlobStorageFolders.Documents, file.FileStorageId);

                        stream = await printerFriendlyHelper.GeneratePrinterFriendlyVersionAsync(
                                        streamFile,
                                        mimeType,
                                        key,
                                        printerFriendlySettingsStorageId);
                    }
                    mimeType = "application/pdf";
                    break;

                case Api.DocumentDownloadTypes.SignatureMarks:
                    name = $"{name}-{printerFriendlyLocalizer["SignatureMarks"]}.pdf";

                    var printerFriendlySettingsId =
                        await settingService.GetValueAsync<string>(Settings.PrinterFriendlySettingsJsonStorageId, subscriptionId: document?.SubscriptionId);

                    if (!isFile)
                    {
                        if (string.IsNullOrEmpty(document.SignedDocument.CMSStorageId))
                            throw exception.Api(ErrorCodes.Document_NotSigned);

                        var streamFile = await blobStorage.GetStreamAsync(BlobStorageFolders.CMS, document.SignedDocument.CMSStorageId);

                        stream = await printerFriendlyHelper.GenerateSignatureMarksVersionAsync(
                                        streamFile,
                                        mimeType,
                                        key,
                                        printerFriendlySettingsId,
                                        document);
                    }
                    else
                    {
                        var streamFile = await blobStorage.GetStreamAsync(BlobStorageFolders.Documents, file.FileStorageId);

                        stream = await printerFriendlyHelper.GenerateSignatureMarksVersionAsync(
                                        streamFile,
                                        mimeType,
                                        key,
                                        printerFriendlySettingsId);
                    }
                    mimeType = "application/pdf";
                    break;

                case Api.DocumentDownloadTypes.SigningTags:
                    name = $"{name}-{printerFriendlyLocalizer["SigningTags"]}.pdf";

                    if (!isFile)
                    {
                        if (string.IsNullOrEmpty(document.SignedDocument.CMSStorageId))
                            throw exception.Api(ErrorCodes.Document_NotSigned);

                        var streamFile = await blobStorage.GetStreamAsync(BlobStorageFolders.CMS, document.SignedDocument.CMSStorageId);

                        stream = await signingTagsHelper.GenerateSigningTagsAsync(
                                        streamFile,
                                        mimeType,
                                        key,
                                        document);
                    }
                    else
                    {
                        var streamFile = await blobStorage.GetStreamAsync(BlobStorageFolders.Documents, file.FileStorageId);

                        stream = await signingTagsHelper.GenerateSigningTagsAsync(
                                        streamFile,
                                        mimeType,
                                        key);
                    }
                    mimeType = "application/pdf";
                    break;

                case Api.DocumentDownloadTypes.Signed:
                    name = $"{name}-{printerFriendlyLocalizer["Signed"]}";
                    // A PDF or XML document that is not forced to CAdES keeps its own extension;
                    // anything else is served as a detached PKCS#7 file. For example, a DOCX named
                    // "Contract" with Filename "c.docx" becomes "Contract-Signed.docx.p7s".
                    if (!document.ForceCadesSignature && document.MimeType == "application/pdf")
                    {
                        name += ".pdf";
                    }
                    else if (!document.ForceCadesSignature && MimeTypes.Xml.Contains(mimeType))
                    {
                        name += ".xml";
                    }
                    else
                    {
                        mimeType = "application/pkcs7-signature";
                        name = name + Path.GetExtension(nameFile) + ".p7s";
                    }

                    if (string.IsNullOrEmpty(document.SignedDocument.CMSStorageId))
                        throw exception.Api(ErrorCodes.Document_NotSigned);
                    stream = await blobStorage.OpenReadAsync(BlobStorageFolders.CMS, document.SignedDocument.CMSStorageId);
                    break;

                case Api.DocumentDownloadTypes.Stamped:
                    name = nameFile;

                    if (!isFile)
                    {
                        var originalStream = await blobStorage.GetStreamAsync(BlobStorageFolders.Documents, document.FileStorageId);
                        var marks = await documentMarkRepository.SelectByDocumentIdAsync(document.Id, null, true, false);
                        var marksToBeStamped = marks.ConvertAll(dm => new Classes.Dto.DocumentMarkDto(dm));

                        // Parallel signatures stamp every mark together with the signer list;
                        // other signature types use the sequential stamping path.
                        if (document.SignatureType == SignatureTypes.Parallel)
                        {
                            var signers = await this.flowActionRepository.SelectSignersByDocumentAsync(document.Id);
                            stream = await this.documentMarkService.StampAllMarksAsync(originalStream, marksToBeStamped, document.Id, signers);
                        }
                        else
                            stream = await this.documentMarkService.StampMarksAsync(originalStream, marksToBeStamped, document.Id);
                    }
                    else
                    {
                        stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Documents, file.FileStorageId);
                    }
                    break;

                default:
                    name = nameFile;
                    if (!isFile)
                    {
                        // The untouched original is served only when validation stamps are enabled
                        // and original downloads are allowed; when that blob is missing, the
                        // stored document file is used instead.
                        if (validationStampConfig.Value.Enabled && validationStampConfig.Value.AllowOriginalFileDownload)
                            stream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.OriginalDocuments, document.Key);
                        else stream = null;
                        // isUnmodifiedOriginal is set only when the original blob was found, which
                        // later keeps the watermark off that stream.
                        if (stream == null)
                            stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Documents, document.FileStorageId);
                        else isUnmodifiedOriginal = true;
                    }
                    else
                    {
                        stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Documents, file.FileStorageId);
                    }
                    break;
            }

            // The original-file watermark applies only to non-file PDF downloads of documents that
            // are not concluded, and never to an unmodified original pulled from the originals
            // folder. For a file download document is null, so the check short-circuits before any
            // member access.
            if(!isUnmodifiedOriginal && mimeType != "application/pkcs7-signature" && !(document == null || document.MimeType != "application/pdf" || document.IsConcluded))
            {
                var ts = validationStampConfig.Value;
                if ((ts.Enabled && ts.AddSimplifiedManifest) || document.HasExternalFlow)
                    stream = markHelper.GenerateOriginalFileWatermark(stream);
            }
            return (stream, name, mimeType);
        }

        /// <summary>
        /// Name-only counterpart of the naming in GetDocumentFileAsync; the two must stay in step
        /// so ticket names match the actual downloads.
        /// </summary>
        public string GetDocumentFileName(Document document, Api.DocumentTicketType type)
        {
            string name = document.Name;

            switch (type)
            {
                case Api.DocumentTicketType.Print:
                    name = $"{name}-{printerFriendlyLocalizer["PrintVersion"]}.pdf";

                    break;

                case Api.DocumentTicketType.SignatureMarks:
                    name = $"{name}-{printerFriendlyLocalizer["SignatureMarks"]}.pdf";

                    break;

                case Api.DocumentTicketType.SigningTags:
                    name = $"{name}-{printerFriendlyLocalizer["SigningTags"]}.pdf";

                    break;

                case Api.DocumentTicketType.Signed:
                    name = $"{name}-{printerFriendlyLocalizer["Signed"]}";
                    if (!document.ForceCadesSignature && document.MimeType == "application/pdf")
                    {
                        name += ".pdf";
                    }
                    else if (!document.ForceCadesSignature && MimeTypes.Xml.Contains(document.MimeType))
                    {
                        name += ".xml";
                    }
                    else
                    {
                        name = name + Path.GetExtension(document.Filename) + ".p7s";
                    }
                    break;

                case Api.DocumentTicketType.Stamped:
                    name = document.Filename;
                    break;

                default:
                    name = document.Filename;
                    break;
            }

            return name;
        }
        public async Task CompleteNotarizationAsync(Document document)
        {
            // Checked again at completion because the notary type may have stopped being supported
            // after scheduling.
            if (!notarizeConfig.IsTypeSupported(document.NotaryType))
                throw new NotImplementedException($"Unsupported notary type: {document.NotaryType}");

            business.AddEvent(ApiEventTypes.Document_Notarized, document);
            // The document is concluded and the event added before the single save, so both are
            // persisted together.
            await concludeDocumentAsync(document);

            await dbContext.SaveChangesAsync();

            // Follow-up jobs are enqueued only after the save succeeds, so they read the concluded
            // state.
            await enqueueUpdateActionJobsAsync(document);
        }

        public void ScheduleNotarization(Document document)
        {
            // Only documents still waiting for signatures, with a supported notary type, can be
            // scheduled; the job receives just the id and reloads the document itself.
            if(document.Status != ApiDocumentStatus.WaitingSignatures 
                        || !notarizeConfig.IsTypeSupported(document.NotaryType))
                throw exception.Api(ErrorCodes.Document_CantNotarize);

            jobScheduler.Enqueue<INotarizeJob>(j => j.RunAsync(document.Id, JobCancellationToken.Null));
        }
    }
}
