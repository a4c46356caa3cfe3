/*
 * Serves downloads of documents and their attachments in several renderings, builds the matching
 * download file names, and updates document state for notarization, signer positioning and
 * editable information. GetDocumentFileAsync resolves either a Document or a DocumentFile by id
 * and checks status. It then picks a blob folder and storage id, may pass the stream through
 * printer-friendly, signature-mark, signing-tag or mark-stamping helpers, and may finally overlay
 * an original-file watermark. GetDocumentFileName applies the same naming rules to ticket types
 * without reading storage. The update methods change the tracked entity, record events through
 * business.AddEvent and persist with dbContext.SaveChangesAsync; CompleteNotarizationAsync and
 * UpdateDocumentInformationAsync start follow-up jobs only after that save.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business {

    public partial class DocumentService {

        /// <summary>
        /// Download document file
        /// </summary>
        /// <param name="id">Document id</param>
        /// <param name="type">Type document content to download</param>
        /// <param name="isFile">Is file</param>
        public async Task<(Stream stream, string fileName, string mimeType)> GetDocumentFileAsync(
            Guid id,
            DocumentDownloadTypes type,
            bool isFile,
            bool preview = false
        ) {
            // Only one of document and file is loaded, depending on isFile, and the other stays
            // null; later branches and the final watermark check rely on that null.
            Document document = null;
            DocumentFile file = null;
            // Set only when the default branch serves the stored unmodified original, which makes
            // the final watermark step skip the stream.
            var isUnmodifiedOriginal = false;
            string name, mimeType, key, filename;
            Stream stream;

            if (!isFile) {
                // Original and MarksInDocument work from the document's own file, and every other
                // type works from signed content; the two repository flags are true only for those
                // other types.
                var isOriginalContent =
                    type == DocumentDownloadTypes.Original ||
                    type == DocumentDownloadTypes.MarksInDocument;

                document = await documentRepository.SelectFileByIdAsync(id, !isOriginalContent, !isOriginalContent);

                name = document.Name;
                filename = document.Filename;
                mimeType = document.MimeType;
                key = document.Key;

                // Original and Print skip these checks, so a canceled, expired or refused document
                // can still be fetched in those two forms. A refused document passes for the other
                // types only when the download config enables it.
                if (type != DocumentDownloadTypes.Original && type != DocumentDownloadTypes.Print) {

                    if (document.IsCanceled)
                        throw exception.Api(ErrorCodes.DocumentAndDownloadNotAllowed_DocumentCancelled);
                    if (document.IsExpired)
                        throw exception.Api(ErrorCodes.DocumentAndDownloadNotAllowed_DocumentExpired);
                    if (document.IsRefused && !documentDownloadConfig.EnableRefusedDocumentDownload)
                        throw exception.Api(ErrorCodes.DocumentAndDownloadNotAllowed_DocumentRefused);
                }
            }
            else {
                // Here id is a DocumentFile id, and attachments get no status checks at all.
                file = await documentFileRepository.SelectByIdAsync(id);

                name = file.Name;
                filename = file.Filename;
                mimeType = file.MimeType;
                key = file.Key;

                // Attachments have no signed content of their own, so Signed is remapped to
                // Original and falls through to the default branch, which serves the raw stored
                // file.
                if (type == DocumentDownloadTypes.Signed)
                    type = DocumentDownloadTypes.Original;
            }

            switch (type) {
                case DocumentDownloadTypes.Print:
                case DocumentDownloadTypes.SignaturesManifest:
                    var generateManifestOnly = type == DocumentDownloadTypes.SignaturesManifest;

                    // Example: a document named "Contract" with type Print gets "Contract-"
                    // followed by the localized PrintVersion text and ".pdf".
                    name = $"{name}-{printerFriendlyLocalizer[(!generateManifestOnly ? "PrintVersion" : "SignaturesManifest")]}.pdf";
                    // For attachments document is null, so the subscription id passed here is
                    // null.
                    var printerFriendlySettingsStorageId = await settingService.GetValueAsync(
                        Constants.Settings.PrinterFriendlySettingsJsonStorageId,
                        null,
                        document?.SubscriptionId);


                    if (!isFile) {
                        // Every signed-content branch needs a CMS storage id on the signed
                        // document and throws SignedDocumentDoesNotExists when it is empty.
                        if (string.IsNullOrEmpty(document.SignedDocument.CMSStorageId))
                            throw exception.Api(ErrorCodes.SignedDocumentDoesNotExists);

                        var s = await blobStorage.GetStreamAsync(
                            BlobStorageFolders.CMS,
                            document.SignedDocument.CMSStorageId
                        );


                        // The source mimeType and key are still passed here; mimeType is set to
                        // PDF only after generation.
                        var r = await printerFriendlyHelper.GeneratePrinterFriendlyVersionAsync
                        (
                            s,
                            mimeType,
                            key,
                            printerFriendlySettingsStorageId,
                            document,
                            generateManifestOnly,
                            null
                        );


                        // Only the first matching status is applied, checked as canceled, expired,
                        // then refused. Since SignaturesManifest already threw for canceled and
                        // expired documents, those two watermarks reach Print output only, while
                        // refused can reach both when refused downloads are enabled.
                        if (document.IsCanceled)
                            r = markHelper.GenerateCanceledDocumentWatermark(r);
                        else if (document.IsExpired)
                            r = markHelper.GenerateExpiredDocumentWatermark(r);
                        else if (document.IsRefused)
                            r = markHelper.GenerateRefusedDocumentWatermark(r);

                        stream = r;
                    }
                    else {
                        var s = await blobStorage.GetStreamAsync(
                            BlobStorageFolders.Documents,
                            file.FileStorageId
                        );

                        // Attachments read from the Documents folder with no document, and
                        // generateManifestOnly is passed as false, so Print and SignaturesManifest
                        // send the same arguments here and differ only in the file name.
                        var r = await printerFriendlyHelper.GeneratePrinterFriendlyVersionAsync(s, mimeType, key, printerFriendlySettingsStorageId, null, false, null);
                        stream = r;
                    }
                    // Set after generation, so the helper above still received the source MIME
                    // type.
                    mimeType = "application/pdf";
                    break;
                case DocumentDownloadTypes.SignatureMarks:
                    // Uses the same source selection as the print branch, but adds no status
                    // watermark.
                    name = $"{name}-{printerFriendlyLocalizer["SignatureMarks"]}.pdf";
                    printerFriendlySettingsStorageId = await settingService.GetValueAsync(
                        Constants.Settings.PrinterFriendlySettingsJsonStorageId,
                        null,
                        document?.SubscriptionId
                    );

                    if (!isFile) {
                        if (string.IsNullOrEmpty(document.SignedDocument.CMSStorageId))
                            throw exception.Api(ErrorCodes.SignedDocumentDoesNotExists);

                        var sd = await blobStorage.GetStreamAsync(
                            BlobStorageFolders.CMS,
                            document.SignedDocument.CMSStorageId
                        );

                        // For documents the helper receives the CMS stream plus the document; for
                        // attachments the document argument is null.
                        var rd = await printerFriendlyHelper.GenerateSignatureMarksVersionAsync
                        (
                            sd,
                            mimeType,
                            key,
                            printerFriendlySettingsStorageId,
                            document
                          );

                        stream = rd;
                    }
                    else {
                        var sd = await blobStorage.GetStreamAsync(
                            BlobStorageFolders.Documents,
                            file.FileStorageId
                        );

                        var rd = await printerFriendlyHelper.GenerateSignatureMarksVersionAsync(
                            sd,
                            mimeType,
                            key,
                            printerFriendlySettingsStorageId,
                            null
                          );

                        stream = rd;
                    }

                    mimeType = "application/pdf";
                    break;
                case DocumentDownloadTypes.SigningTags:
                    // Unlike the print and signature-mark branches, no printer-friendly settings
                    // id is read for signing tags.
                    name = $"{name}-{printerFriendlyLocalizer["SigningTags"]}.pdf";

                    if (!isFile) {
                        if (string.IsNullOrEmpty(document.SignedDocument.CMSStorageId))
                            throw exception.Api(ErrorCodes.SignedDocumentDoesNotExists);

                        var r = await blobStorage.GetStreamAsync(
                            BlobStorageFolders.CMS,
                            document.SignedDocument.CMSStorageId
                        );


                        var st = await signingTagsHelper.GenerateSigningTagsAsync(
                            r,
                            mimeType,
                            key,
                            document
                        );

                        stream = st;
                    }
                    else {
                        var r = await blobStorage.GetStreamAsync(
                            BlobStorageFolders.Documents,
                            file.FileStorageId
                        );

                        var st = await signingTagsHelper.GenerateSigningTagsAsync(
                            r,
                            mimeType,
                            key,
                            null
                        );

                        stream = st;
                    }

                    mimeType = "application/pdf";
                    break;
                case DocumentDownloadTypes.Signed:
                    // Only documents reach this case, because attachments had Signed remapped to
                    // Original above.
                    name = $"{name}-{printerFriendlyLocalizer["Signed"]}";

                    // Example: a PDF without forced CAdES gets ".pdf" and an XML type gets ".xml",
                    // both keeping their MIME type. Anything else, or any forced CAdES, gets the
                    // source extension plus ".p7s"; "report.docx" yields a name ending ".docx.p7s"
                    // with a PKCS#7 MIME type.
                    if (!document.ForceCadesSignature && document.MimeType == "application/pdf") {
                        name += ".pdf";
                    }
                    else if (!document.ForceCadesSignature && Constants.MimeTypes.Xml.Contains(mimeType)) {
                        name += ".xml";
                    }
                    else {
                        mimeType = "application/pkcs7-signature";
                        name += $"{Path.GetExtension(filename)}.p7s";
                    }

                    if (string.IsNullOrEmpty(document.SignedDocument.CMSStorageId))
                        throw exception.Api(ErrorCodes.SignedDocumentDoesNotExists);

                    // The signed content is returned as stored in the CMS folder, with no
                    // transformation.
                    stream = await blobStorage.OpenReadAsync(
                        BlobStorageFolders.CMS,
                        document.SignedDocument.CMSStorageId
                    );

                    break;
                case DocumentDownloadTypes.MarksInDocument:
                    // The download name here is the stored filename, not the display name.
                    name = filename;

                    if (!isFile) {

                        var originalStream = await blobStorage.GetStreamAsync(
                            BlobStorageFolders.Documents,
                            document.FileStorageId
                        );


                        var marks = await documentMarkRepository.SelectByDocumentIdAsync(document.Id);

                        // The signature sheet is appended to the original before stamping, so the
                        // marks are stamped onto the combined stream.
                        originalStream = signatureSheetService.AppendTo(originalStream, document);

                        // Only marks that are ready to be stamped and not yet stamped on the CMS
                        // are applied; any others are left out.
                        var marksToBeStamped = marks
                            .FindAll(dm => dm.IsReadyToBeStamped && !dm.IsStampedOnCMS)
                            .ConvertAll(dm => new DocumentMarkDto(dm));

                        // Cosigned documents use the stamping call that also takes the signers and
                        // the subscription id.
                        if (document.SignatureType == SignatureTypes.CosignedDocument) {
                            var signers = await flowActionRepository.SelectSignersByDocumentAsync(document.Id);

                            stream = await documentMarkService.StampAllMarksAsync(originalStream, marksToBeStamped, document.Id, signers, document.SubscriptionId);
                        }
                        else {
                            stream = await documentMarkService.StampMarksAsync(originalStream, marksToBeStamped, document.Id);
                        }
                    }
                    else {
                        // Attachments carry no marks, so the raw stored file is returned.
                        stream = await blobStorage.OpenReadAsync(
                            BlobStorageFolders.Documents,
                            file.FileStorageId
                        );
                    }

                    break;
                default:
                    name = filename;

                    if (!isFile) {
                        // With the validation stamp enabled and original download allowed, the
                        // copy in OriginalDocuments keyed by document.Key is preferred; a null
                        // result falls back to the regular stored file.
                        stream = validationStampConfig.Value.Enabled && validationStampConfig.Value.AllowOriginalFileDownload
                            ? await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.OriginalDocuments, document.Key)
                            : null;

                        if (stream == null) {
                            stream = await blobStorage.OpenReadAsync(
                                BlobStorageFolders.Documents,
                                document.FileStorageId
                            );
                        }
                        else {
                            // Flags the stream as the unmodified original so the final watermark
                            // step leaves it untouched.
                            isUnmodifiedOriginal = true;
                        }
                    }
                    else {
                        stream = await blobStorage.OpenReadAsync(
                            BlobStorageFolders.Documents,
                            file.FileStorageId
                        );
                    }

                    break;
            }

            // ER-55: Adiciona marca d'água no topo do documento original indicando arquivo original (quando habilitado)
            if (!isUnmodifiedOriginal && mimeType != "application/pkcs7-signature" && document != null && document.MimeType == "application/pdf" && !document.IsConcluded) {
                // The && binds tighter than ||, so a document with an external flow always gets
                // the original-file watermark, whatever the validation stamp settings are. This
                // applies to every PDF download type, print and mark versions included; a signed
                // download served as PKCS#7 (CAdES forced) is not a PDF and is left as it is.
                // Attachments never get it, because document is null for them.
                var vsConfig = validationStampConfig.Value;
                if (vsConfig.Enabled && vsConfig.AddSimplifiedManifest || document.HasExternalFlow) {
                    stream = markHelper.GenerateOriginalFileWatermark(stream);
                }
            }

            // The returned MIME type can differ from the stored one: it is PDF for generated
            // renderings and PKCS#7 for signed content outside the PDF and XML cases.
            return (stream, name, mimeType);
        }

        /// <summary>
        /// Get document file name
        /// </summary>
        public string GetDocumentFileName(
            Document document,
            DocumentTicketType type
       ) {

            // Mirrors the naming in GetDocumentFileAsync for ticket types, so both need to change
            // together. Any ticket type without a case here gets the stored filename.
            var name = document.Name;

            switch (type) {
                case DocumentTicketType.PrintVersion:
                    name = $"{name}-{printerFriendlyLocalizer["PrintVersion"]}.pdf";
                    break;
                case DocumentTicketType.SignatureMarks:
                    name = $"{name}-{printerFriendlyLocalizer["SignatureMarks"]}.pdf";
                    break;
                case DocumentTicketType.SigningTags:
                    name = $"{name}-{printerFriendlyLocalizer["SigningTags"]}.pdf";
                    break;
                case DocumentTicketType.Signed:
                    name = $"{name}-{printerFriendlyLocalizer["Signed"]}";

                    // Checks document.MimeType directly; only the name changes here, since no MIME
                    // type is returned.
                    if (!document.ForceCadesSignature && document.MimeType == "application/pdf") {
                        name += ".pdf";
                    }
                    else if (!document.ForceCadesSignature && Constants.MimeTypes.Xml.Contains(document.MimeType)) {
                        name += ".xml";
                    }
                    else {
                        name += $"{Path.GetExtension(document.Filename)}.p7s";
                    }

                    break;
                case DocumentTicketType.MarksInDocument:
                    name = document.Filename;
                    break;
                default:
                    name = document.Filename;
                    break;
            }

            return name;
        }

        /// <summary>
        /// Complete document notarization
        /// </summary>
        public async Task CompleteNotarizationAsync(Document document) {

            #region Validate document flow

            // An unsupported notary type throws NotImplementedException rather than an API error
            // code.
            if (!notarizeConfig.IsTypeSupported(document.NotaryType))
                throw new NotImplementedException($"Unsupported notary type: {document.NotaryType}");

            #endregion Validate document flow

            #region Create event

            // The event and the changes from concluding are only tracked at this point; the single
            // save below persists them together.
            business.AddEvent(EventTypes.NotarizationConcluded, document, null);

            await concludeDocumentAsync(document, null, false);

            #endregion Create event

            #region Save changes

            await dbContext.SaveChangesAsync();

            // Runs after the save, so follow-up jobs are enqueued only once the changes are
            // stored; if the save throws, no jobs are enqueued.
            await enqueueUpdateActionJobsAsync(document, null, null);

            #endregion Save changes
        }

        /// <summary>
        /// Schedule job to complete notarization of document
        /// </summary>
        public void ScheduleNotarization(Document document) {

            #region Validate document flow

            // Only documents still in Waiting status with a supported notary type can be
            // scheduled.
            if (document.Status != DocumentStatus.Waiting || !notarizeConfig.IsTypeSupported(document.NotaryType))
                throw exception.Api(ErrorCodes.FlowCannotSchedule);

            #endregion Validate document flow

            // Only the document id goes into the Hangfire job; Hangfire swaps
            // JobCancellationToken.Null for the job's own token when it runs. Nothing is saved
            // here.
            jobScheduler.Enqueue<INotarizeJob>(j => j.RunAsync(document.Id, JobCancellationToken.Null));
        }

        /// <summary>
        /// Update document signer positioning and automatic signature positioning settings.
        /// </summary>
        public async Task UpdateSignerPositioningSettingsAsync(
            Document doc,
            Api.Documents.DocumentSignerPositioningSettingsModel request
        ) {

            #region Validations

            // Checks run in this order and the first failing state picks the error code; a
            // document that is both canceled and paused reports canceled.
            if (doc.IsCanceled)
                throw exception.Api(ErrorCodes.PrepareSignatureSheetDocumentCanceled);

            if (doc.IsExpired)
                throw exception.Api(ErrorCodes.PrepareSignatureSheetDocumentExpired);

            if (doc.IsRefused)
                throw exception.Api(ErrorCodes.PrepareSignatureSheetDocumentRefused);

            if (doc.IsPaused)
                throw exception.Api(ErrorCodes.PrepareSignatureSheetDocumentPaused);

            if (anyParticipantHasActed(doc))
                throw exception.Api(ErrorCodes.PrepareSignatureSheetParticipantHasActed);

            // The request is validated against the subscription before the effective values are
            // resolved from it.
            subscriptionService.ValidateSignerPositioningSettings(
                doc.Subscription,
                request.SignerPositioningEnabled,
                request.AutomaticSignaturePositioning
            );

            #endregion Validations

            bool newSignerPositioningEnabled = subscriptionService.CheckSignerPositioningEnabled(
                doc.Subscription,
                request.SignerPositioningEnabled
            );

            AutomaticSignaturePositioningModes newAutomaticSignaturePositioning = subscriptionService.ResolveAutomaticSignaturePositioning(
                doc.Subscription,
                request.AutomaticSignaturePositioning
            );

            // An event is added only when an effective value changes; its detail text joins the
            // previous and new values with a "|".
            if (doc.SignerPositioningEnabled != newSignerPositioningEnabled || doc.AutomaticSignaturePositioning != newAutomaticSignaturePositioning)
                business.AddEvent(
                    EventTypes.DocumentSignerPositioningUpdated,
                    doc,
                    $"previous: SignerPositioningEnabled={formatOverride(doc.SignerPositioningEnabled)}, AutomaticSignaturePositioning={formatOverride(doc.AutomaticSignaturePositioning)}"
                    + $"|new: SignerPositioningEnabled={formatOverride(newSignerPositioningEnabled)}, AutomaticSignaturePositioning={formatOverride(newAutomaticSignaturePositioning)}"
                );

            // The fields are assigned and UpdateDate refreshed even when nothing changed.
            doc.SignerPositioningEnabled = newSignerPositioningEnabled;
            doc.AutomaticSignaturePositioning = newAutomaticSignaturePositioning;
            doc.UpdateDate = DateTimeOffset.Now;

            // Runs after the assignment so the signature sheet services see the new settings. If
            // any of them throws, SaveChangesAsync is never reached and this call stores nothing.
            await signatureSheetService.ValidatePrePositioningAsync(doc, doc.Subscription);

            await signatureSheetService.ReconcileAsync(doc, doc.Subscription);

            await signatureSheetService.ValidateMarksTheFootnoteCannotCarryAsync(doc, doc.Subscription);

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Update document information
        /// </summary>
        public async Task UpdateDocumentInformationAsync(Document document, Api.Documents.UpdateDocumentInformationsRequest request) {

            // Tag labels are validated before anything on the document is compared or changed.
            await validateTagLabelsForUpdateAsync(document, request);

            // Only documents that are not concluded, canceled or expired may change expiration;
            // for others the current date is kept and the request value is ignored.
            bool isDocumentInStatusToValidateExpirationDate = !document.IsConcluded && !document.IsCanceled && !document.IsExpired;

            // For active documents a null request date clears expiration. Example: a document with
            // a date and a request without one gives null, which counts as a change.
            DateTimeOffset? newExpirationDate = isDocumentInStatusToValidateExpirationDate
                ? (request.ExpirationDate != null ? getExpirationDate(request.ExpirationDate.Value.DateTime) : null)
                : document.ExpirationDate;

            // Expiration validation runs only when the effective date actually differs from the
            // stored one.
            if (isDocumentInStatusToValidateExpirationDate && newExpirationDate != document.ExpirationDate) {
                validateExpirationDate(request, true);
            }

            // These flags are computed before any assignment, so the event details below still see
            // the previous values.
            bool hasChangedName = request.Name != document.Name;
            bool hasChangedDescription = request.Description != document.Description;
            bool hasChangedExpirationDate = document.ExpirationDate != newExpirationDate;
            // A null access validation type in the request means keep the current one, so it never
            // counts as a change.
            bool hasChangedAccessValidationType = request.AccessValidationType != null && request.AccessValidationType != document.AccessValidationType;
            // The tag repository applies the tag changes and returns the created, edited and
            // deleted tags that the event records.
            var (createdTags, editedTags, deletedTags) = documentTagRepository.UpdateDocument(document, request);

            // Previous values are filled only for fields that changed, while the current name,
            // description and expiration date are always recorded.
            var eventDetails = new DocumentEventInformationEditedDetailsJson {
                PreviousName = hasChangedName ? document.Name : null,
                CurrentName = request.Name,
                HasChangedName = hasChangedName,
                PreviousDescription = hasChangedDescription ? document.Description : null,
                CurrentDescription = request.Description,
                HasChangedDescription = hasChangedDescription,
                PreviousExpirationDate = hasChangedExpirationDate ? document.ExpirationDate : null,
                CurrentExpirationDate = newExpirationDate,
                HasChangedExpirationDate = hasChangedExpirationDate,
                PreviousAccessValidationType = hasChangedAccessValidationType ? document.AccessValidationType : null,
                CurrentAccessValidationType = hasChangedAccessValidationType ? request.AccessValidationType : null,
                HasChangedAccessValidationType = hasChangedAccessValidationType,
                AddedTags = createdTags.ConvertAll(dt => mc.ToJson(dt)),
                EditedTags = editedTags,
                DeletedTags = deletedTags.ConvertAll(dt => mc.ToJson(dt))
            };

            Agent currentAgent = business.CurrentAgent;
            // Name and description are always overwritten with the request values, including null.
            document.Name = request.Name;
            document.Description = request.Description;

            if (request.AccessValidationType != null)
                document.AccessValidationType = request.AccessValidationType.Value;

            document.UpdateDate = DateTimeOffset.Now;
            document.ExpirationDate = newExpirationDate;

            // Clears the stored expiration job id whenever the date changes; a new job is
            // scheduled only after the save below.
            if (hasChangedExpirationDate)
                document.ExpireDocumentJobId = null;

            // The notification is sent before the save, and it gets the same event details that
            // are stored.
            await notificationService.NotifyDocumentInformationUpdatedAsync(document, currentAgent, eventDetails);

            // The event details are stored as a JSON blob, and the event text refers to it as
            // "jsonBlobId:" followed by the blob id.
            string blobJsonId = await jsonService.UpdateAsync(
                BlobStorageFolders.EventDetails,
                null,
                eventDetails
            );

            business.AddEvent(EventTypes.DocumentInformationsUpdated, document, "jsonBlobId:" + blobJsonId);

            await dbContext.SaveChangesAsync();


            // Reschedule the expiration job when the expiration date has changed
            if (hasChangedExpirationDate) {
                // A new date schedules an expiration job for this single document; a removed date
                // only logs, so the document is left with no expiration job.
                if (newExpirationDate.HasValue) {
                    await scheduleExpireDocumentsJobAsync(new List<Guid> { document.Id }, newExpirationDate.Value);
                    logger.LogInformation($"Updated expiration date {newExpirationDate.Value} for document {document.Id}");
                }
                else {
                    logger.LogInformation($"Removed expiration date of document {document.Id}");
                }
            }

            // Runs last, after the save and any expiration rescheduling.
            enqueueNotSentNotifications(document);
        }

        // Re-derives the signature sheet after the flow membership changed. Signers left without a slot
        // are rejected unless the caller accepts the footnote visual representation.
        private async Task refreshSignatureSheetAfterFlowEditAsync(Document doc, bool acceptFootnoteVisualRepresentation) {

            // Pre-positioning is validated before the refresh, so an invalid layout stops the
            // method before the sheet is rebuilt.
            await signatureSheetService.ValidatePrePositioningAsync(doc, doc.Subscription);

            // The refresh returns the signers that ended up without a slot on the signature sheet.
            var withoutSlot = await signatureSheetService.RefreshAsync(doc, doc.Subscription);

            await signatureSheetService.ValidateMarksTheFootnoteCannotCarryAsync(doc, doc.Subscription);

            // Example: two signers without a slot and no footnote acceptance throw
            // SignatureSheetCapacityExceeded with Count 2; with acceptance the method returns
            // normally.
            if (withoutSlot.Count > 0 && !acceptFootnoteVisualRepresentation)
                throw exception.Api(ErrorCodes.SignatureSheetCapacityExceeded, new { Count = withoutSlot.Count });
        }
    }
}
