using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Creates documents asynchronously based on the provided CreateDocumentsDataModel and associated file data.
        /// </summary>
        /// <remarks>This method performs extensive validation and processing of the input data, including
        /// file uploads, flow actions, and document attachments. It supports advanced scenarios such as envelope bundling
        /// and notification management. Callers should ensure that the subscription and
        /// details parameters are correctly populated to avoid validation errors.</remarks>
        /// <param name="details">An object containing the details for all documents to be created, including flow actions, notification
        /// settings, and other metadata. Cannot be null.</param>
        /// <param name="envelopeName">The name of the envelope that bundles all files into one document. Null or empty if no envelope is created.</param>
        /// <param name="files">A list of uploaded files corresponding to the documents being created.</param>
        /// <param name="attachments">An optional list of file uploads to be attached to the created documents. May be null if no attachments are
        /// required.</param>
        /// <param name="participantsDataFile">An optional CSV file with the participants of each document.</param>
        /// <param name="template">An optional template whose PDF/A settings are applied to the documents.</param>
        /// <param name="folder">An optional folder in which the documents are created.</param>
        /// <param name="xmlNamespaces">Optional XML namespaces stored for XML documents.</param>
        /// <param name="fileFieldValuesDictionary">An optional dictionary mapping upload IDs to template field values.</param>
        /// <param name="subscription">The subscription context for the document creation operation. Determines ownership and permissions for the
        /// resulting documents. Cannot be null.</param>
        /// <param name="existingNotificationDict">An optional dictionary mapping notification users to their existing notification collections. When given,
        /// notifications are collected into it instead of being created here.</param>
        /// <param name="areFilesScanned">true if the uploaded files are scanned documents that receive an external signature signer; otherwise, false.</param>
        /// <param name="currentAgent">The agent creating the documents, used for auditing purposes.</param>
        /// <param name="scheduleUsersAccessJob">true to schedule a job that processes users with access to the created documents; otherwise, false.</param>
        /// <param name="scheduleExpirationJob">true to schedule the expiration job and the documents created webhook job; otherwise, false.</param>
        /// <param name="filesDictionary">An optional dictionary mapping file IDs to their stored blob information. Used to avoid re-uploading files that have
        /// already been processed. Can be null.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a CreateDocumentsResponse object
        /// with the details of the created documents, rectified participants, and any envelope files generated.</returns>
        public async Task<CreateDocumentsResponse> CreateDocumentsAsync(
            CreateDocumentsDataModel details,
            string? envelopeName,
            List<FileUploadModel> files,
            List<Melsano.Signer.Api.Attachments.AttachmentUploadModel>? attachments,
            UploadModel? participantsDataFile,
            Template? template,
            Folder? folder,
            List<XmlNamespaceModel>? xmlNamespaces,
            Dictionary<string, List<TemplateFieldValueDto>>? fileFieldValuesDictionary,
            Subscription subscription,
            Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>? existingNotificationDict,
            bool areFilesScanned,
            Agent currentAgent,
            bool scheduleUsersAccessJob,
            bool scheduleExpirationJob,
            Dictionary<string, (BlobInfo, string, bool?)>? filesDictionary = null)
        {
            var importedModel = details as ImportDocumentRequest;
            bool isEnvelope = !string.IsNullOrEmpty(envelopeName);

            // Computed once, so every document created by this call shares the same expiration.
            DateTimeOffset? documentsExpirationDate = details.ExpirationDate != null
                ? getExpirationDate(details.ExpirationDate.Value.DateTime)
                : null;

            if (importedModel == null)
            {
                // Imports skip the timestamp and positioning checks, because they describe
                // documents that are already signed.
                validateTimestampSettings(details, files, subscription);
                subscriptionService.ValidateSignerPositioningSettings(subscription, details.SignerPositioningEnabled, details.AutomaticSignaturePositioning);
            }

            List<DocumentFileDto>? documentFiles = null;
            var flowActions = details.FlowActions;
            var observers = details.Observers;
            CsvFileFlowDataDto? csvFileFlowData = null;
            if (template != null)
            {
                // The template overrides the caller's PDF/A settings. This must happen before the
                // conversion steps below read them.
                details.ConvertToPdfA = template.ConvertToPdfA;
                details.PdfAProfile = template.PdfAProfile;
            }

            // Envelopes are skipped here and converted once after their parts are combined, so the
            // merged file is not converted twice.
            if (details.ConvertToPdfA && !isEnvelope)
            {
                files = await convertFilesToPdfAAsync(files, mapPdfAProfile(details.PdfAProfile));
            }

            if (isEnvelope)
            {
                var (envelopeFileDtos, envelopeFile) = await combinePdfInBlobAsync(files, envelopeName!);
                documentFiles = envelopeFileDtos;
                mapEnvelopePartMarksToEnvelopePages(details.FlowActions, documentFiles);

                // From here on, files holds only the combined envelope file, so the loop below
                // creates exactly one document. The part marks were remapped to envelope pages
                // first, because the parts are no longer separate files after this.
                files = new List<FileUploadModel>() { envelopeFile };
                if (details.ConvertToPdfA)
                {
                    files = await convertFilesToPdfAAsync(files, mapPdfAProfile(details.PdfAProfile));
                }
            }
#if CSV_PARTICIPANTS // the per-file participants of a CSV: validateAndBuildCsvFileFlowData is written nowhere and getFlowDataFromCsvAsync (DocumentService.Generation) has no fillMissingCellPhoneWithCc
            else if (participantsDataFile != null)
            {
                var (shouldApply, csvFlows) = await getFlowDataFromCsvAsync(participantsDataFile, details, fillMissingCellPhoneWithCc: false);

                if (shouldApply)
                {
                    business.EnsureValidModel();
                    csvFileFlowData = validateAndBuildCsvFileFlowData(details, files, csvFlows);
                    // These are the union of the flows of every CSV row, so users for all files
                    // are found or created in one pass. Each file's own actions are picked from
                    // csvFileFlowData.FileDictionary inside the loop.
                    flowActions = csvFileFlowData.AllFlowActions;
                    observers = csvFileFlowData.AllObservers;
                }
            }
#endif

            var userDict = await flowActionService.FindOrCreateParticipantsUserAsync(
                flowActions,
                observers,
                subscription,
                details.DisablePendingActionNotifications);
            var rectifiedParticipants = await rectifyParticipantsByUserAsync(flowActions, observers, userDict);

            if (filesDictionary == null)
            {
                filesDictionary = await buildFilesDictionaryAsync(
                    files,
                    details.FlowActions,
                    details.Type,
                    details.AdditionalInfo,
                    csvFileFlowData,
                    details.Tags,
                    details.NotaryType,
                    subscription.Id);
            }

            var results = new List<CreateDocumentResult>();
            var documentList = new List<Document>();
            var attachmentsDictionary = attachments != null
                ? await attachmentService.BuildAttachmentsDictionaryAsync(attachments)
                : null;
            var notificationsDict = existingNotificationDict ?? new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();
            var externalSignatureSigners = new Dictionary<string, Entities.Signer>();
            if (areFilesScanned)
            {
                var participantDict = await buildSignerParticipantsDictionaryAsync(files);

                foreach (var file in files)
                {
                    // Every file Key must be present in participantDict, and the loop below looks
                    // signers up by the same Key.
                    externalSignatureSigners[file.Key!] = await buildExternalSignatureSignerAsync(participantDict[file.Key!]);
                }
            }

            foreach (var createDocumentData in files)
            {
                var fileFlowActions = details.FlowActions;
                var fileObservers = details.Observers;
                var fileNotifiedEmails = details.NotifiedEmails;
                if (csvFileFlowData != null)
                {
                    // The file name must be a key in the CSV data, otherwise the indexer throws.
                    var importFileData = csvFileFlowData.FileDictionary[createDocumentData.Name!];
                    fileFlowActions = importFileData.FlowActions;
                    fileObservers = importFileData.Observers;
                    fileNotifiedEmails = importFileData.NotifiedEmails;
                }

                // The dictionary is keyed by upload Id. A caller-supplied filesDictionary must
                // contain every file or this throws.
                var (blobInfo, fileSha256, hasPreExistingSignatures) = filesDictionary[createDocumentData.Id!];

                var document = new Document
                {
                    Id = Guid.NewGuid(),
                    Name = createDocumentData.DisplayName,
                    Key = fileSha256,
                    Filename = createDocumentData.Name,
                    FileSize = blobInfo.Length,
                    MimeType = createDocumentData.ContentType,
                    ChecksumMd5 = blobInfo.Checksum,
                    FileStorageId = blobInfo.Name,
                    SignedDocument = new SignedDocument(),
                    Status = DocumentStatus.DRAFT,
                    IsDeleted = false,
                    CreatedBy = currentAgent,
                    CreatedById = currentAgent.Id,
                    FolderId = folder?.Id,
                    CreationDate = DateTimeOffset.Now,
                    UpdateDate = DateTimeOffset.Now,
                    ExpirationDate = documentsExpirationDate,
                    Subscription = subscription,
                    SubscriptionId = subscription.Id,
                    Type = details.Type,
                    AccessValidationType = details.AccessValidationType,
                    Description = details.Description.TrimToNull(),
                    ForceCadesSignature = details.ForceCadesSignature,
                    AllowOperators = importedModel == null && details.AllowOperators,
                    HasDetectedPreExistingSignatures = hasPreExistingSignatures == true,
                    IsScanned = areFilesScanned,
                    Version = 1,
                    IsEnvelope = isEnvelope,
                    DocumentTags = documentTagRepository.Create(details.Tags),
                    SignatureType = details.SignatureType,
                    SecurityContextId = details.SignatureType == SignatureTypes.ICP_BRASIL
                        ? details.SecurityContextId
                        : null,
                    TemplateId = template?.Id,
                    DisableNotifications = details.DisableNotifications,
                    TimestampEnabled = details.TimestampEnabled,
                    SignerPositioningEnabled = subscriptionService.CheckSignerPositioningEnabled(
                        subscription,
                        details.SignerPositioningEnabled),
                    AutomaticSignaturePositioning = subscriptionService.ResolveAutomaticSignaturePositioning(
                        subscription,
                        details.AutomaticSignaturePositioning),
                };

                if (importedModel != null)
                {

                    // The source id is kept only when requested and parseable as a Guid. Otherwise
                    // the new Guid assigned above stays.
                    if (importedModel.MaintainDocumentId && Guid.TryParse(importedModel.SourceDocumentId, out var sourceDocumentId))
                    {
                        document.Id = sourceDocumentId;
                    }

                    // When the import has no creation date, it falls back to the update date.
                    document.CreationDate = importedModel.CreationDate ?? importedModel.UpdateDate;
                    document.UpdateDate = importedModel.UpdateDate;
                    // Imported documents start concluded, so the pending-step block below is
                    // skipped for them.
                    await setSignedDocumentAndConcludedStatusAsync(document, importedModel.SignedDocument.Id!);
                    document.SignedDocument.Date = importedModel.UpdateDate;

                    // Evidence files are saved and their storage ids and hashes written back into
                    // importedModel.FlowActions before AddActions reads those models below. Any
                    // other action type, or an EVIDENCE action with no evidences, has its evidence
                    // fields cleared, so ids sent by the caller are never kept. This loop runs for
                    // every file, so each document gets its own saved copy.
                    foreach (var flowActionModel in importedModel.FlowActions) 
                    {
                        if (flowActionModel.Type == FlowActionType.EVIDENCE && 
                            (flowActionModel.Evidences != null || flowActionModel.EvidencesBytes != null))
                        {
                            var (storageId, sha256) = await saveEvidencesFileAsync(
                                flowActionModel.Evidences,
                                flowActionModel.EvidencesBytes);
                            flowActionModel.EvidencesSha256 = sha256;
                            flowActionModel.EvidencesStorageId = storageId;
                        }
                        else if (flowActionModel.Type == FlowActionType.SignRule && 
                            flowActionModel.SignRuleUsersInfo != null)
                        {
                            foreach (var su in flowActionModel.SignRuleUsersInfo)
                            {
                                if (su.Evidences != null || su.EvidencesBytes != null)
                                {
                                    var (storageId, sha256) = await saveEvidencesFileAsync(
                                        su.Evidences,
                                        su.EvidencesBytes);
                                    su.EvidencesSha256 = sha256;
                                    su.EvidencesStorageId = storageId;
                                }
                                else
                                {
                                    su.EvidencesSha256 = null;
                                    su.EvidencesStorageId = null;
                                }
                            }
                            flowActionModel.EvidencesSha256 = null;
                            flowActionModel.EvidencesStorageId = null;
                        }
                        else 
                        {
                            flowActionModel.EvidencesSha256 = null;
                            flowActionModel.EvidencesStorageId = null;
                        }
                    }

                    // An import that carries envelope files is turned into an envelope document
                    // even though isEnvelope is false. No subscription id is passed when building
                    // its file dictionary.
                    if (importedModel.EnvelopeFiles != null && importedModel.EnvelopeFiles.Count > 0)
                    {
                        document.IsEnvelope = true;

                        var fileUpload = importedModel.EnvelopeFiles.ConvertAll(
                            d => (FileUploadModel)d);
                        var envelopeFilesDictionary = await buildFilesDictionaryAsync(
                            fileUpload,
                            flowActions: null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null);

                        await documentFileRepository.ImportEnvelopeFilesAsync(
                            importedModel.EnvelopeFiles,
                            document,
                            currentAgent,
                            envelopeFilesDictionary);
                    }
                }

                if (fileNotifiedEmails != null && fileNotifiedEmails.Count > 0)
                {
                    var notifiedEmails = buildNotifiedEmailsData(fileNotifiedEmails, details.NotifiedEmailsData);
                    document.NotifiedEmailsJsonStorageId = await jsonService.UpdateDocumentNotifiedEmailsJsonAsync(
                        document.NotifiedEmailsJsonStorageId,
                        notifiedEmails);
                }

                // Namespaces are stored only for documents whose MIME type is XML.
                if (xmlNamespaces != null && Constants.MimeTypes.Xml.Contains(createDocumentData.ContentType))
                {
                    await xmlNamespaceRepository.CreateAsync(document.Id, xmlNamespaces);
                }

                // CLOUDHUB counts as an external flow only while that document type is enabled in
                // configuration.
                if (details.Type == DocumentTypes.CLOUDHUB && documentTypesConfig.IsDocumentTypeEnabled(DocumentTypes.CLOUDHUB))
                {
                    document.HasExternalFlow = true;
                }

                if (details.NotaryType.HasValue)
                {
                    document.HasExternalFlow = true;
                    document.NotaryType = details.NotaryType;
                }

                var missingAnchors = new List<string>();
                if (importedModel != null)
                {
                    this.flowActionService.AddActions<FlowActionImportModel>(
                        document,
                        importedModel.FlowActions,
                        details.Observers,
                        userDict,
                        currentAgent,
                        createDocumentData.Id);
                    // Imported documents have operators removed, which matches AllowOperators
                    // being false for them and the operator validation below being skipped.
                    clearOperators(document);
                }
                else
                {
                    // Scanned files get no anchored marks, so missingAnchors stays empty in their
                    // result.
                    if (!areFilesScanned)
                    {
                        missingAnchors = await anchoredMarkService.AddAnchoredMarksAsync(
                            document,
                            fileFlowActions,
                            createDocumentData.Id);
                    }

                    // Add flow actions.
                    this.flowActionService.AddActions<FlowActionCreateModel>(
                        document,
                        fileFlowActions,
                        fileObservers,
                        userDict,
                        currentAgent,
                        createDocumentData.Id);
                }

                // Empty steps are removed before the lowest step is computed, so an empty step
                // never becomes the pending one.
                removeEmptySteps(document);

                if (areFilesScanned)
                {
                    // The external signer is appended after removeEmptySteps, so it is never
                    // pruned. If it is the only action, the uploaded file itself becomes the
                    // signed document and the document is concluded at once.
                    var signer = externalSignatureSigners[createDocumentData.Key!];
                    dbContext.Signers.Add(signer);
                    document.FlowActions.Add(signer);

                    if (document.FlowActions.Count == 1)
                    {
                        await setSignedDocumentAndConcludedStatusAsync(document, createDocumentData.Id!);
                    }
                }

                if (!document.IsConcluded)
                {
                    var minStep = document.FlowActions.Select(fa => fa.Step).Min();
                    setStepPendingAndCreateNotifications(
                        document,
                        minStep,
                        notificationsDict,
                        details.DisablePendingActionNotifications,
                        existingNotificationDict != null);
                }

                if (importedModel == null)
                {
                    business.AddEvent(EventTypes.DOCUMENT_CREATED, document, buildOverridesEventDetails(details.Overrides));
                }
                else
                {
                    await business.AddEventAsync(EventTypes.DOCUMENT_IMPORTED, document, document.CreatedBy);
                }

                // These validations run after all actions, including the scanned-file signer, have
                // been added.
                validateMaxSignersPerDocument(document.FlowActions, document.SignatureType);

                if (importedModel == null)
                {
                    flowActionService.ValidateTelrivikStepExclusivity(document.FlowActions);
                    await flowActionService.ValidateOperatorsAsync(document);
                }

                // The same attachmentsDictionary is shared by every document, so attachment
                // uploads are built once and linked to each document.
                documentList.Add(document);
                var createAttachmentResults = await attachmentService.CreateAsync(
                    document,
                    attachments,
                    document.CreatedBy,
                    attachmentsDictionary);

                results.Add(new CreateDocumentResult
                {
                    UploadId = createDocumentData.Id,
                    DocumentId = document.Id,
                    Attachments = mc.ToModel(createAttachmentResults),
                    MissingAnchors = missingAnchors
                });

                // The first version row mirrors the document's own file data, with Version 1.
                var docVersion = new DocumentVersion()
                {
                    Id = Guid.NewGuid(),
                    Version = document.Version,
                    DocumentId = document.Id,
                    FileStorageId = document.FileStorageId,
                    ChecksumMd5 = document.ChecksumMd5,
                    CreationDate = document.CreationDate,
                    Filename = document.Filename,
                    FileSize = document.FileSize,
                    MimeType = document.MimeType,
                };
                dbContext.DocumentVersions.Add(docVersion);

                if (fileFieldValuesDictionary != null && fileFieldValuesDictionary.ContainsKey(createDocumentData.Id!))
                {
                    foreach (var fileFieldDto in fileFieldValuesDictionary[createDocumentData.Id!])
                    {
                        // Fields with an empty value are not stored.
                        if (!string.IsNullOrEmpty(fileFieldDto.Value))
                        {
                            templateRepository.CreateValue(fileFieldDto.FieldId, fileFieldDto.Value, document);
                        }
                    }
                }
            }

            // The signature sheet steps run in a second pass, only after every document has been
            // fully built. The pre-positioned page check is skipped for imports.
            foreach (var document in documentList)
            {
                if (importedModel == null)
                {
                    await signatureSheetService.ValidatePrePositionedPagesAsync(document);
                }
                await signatureSheetService.ValidatePrePositioningAsync(document, subscription);
                await signatureSheetService.ApplyAsync(document, subscription);
                await signatureSheetService.ValidateMarksTheFootnoteCannotCarryAsync(document, subscription);
            }

            // Nothing is persisted until SaveChangesAsync below, so any exception before then
            // leaves no documents stored.
            await dbContext.Documents.AddRangeAsync(documentList);

            // This list is empty when the caller owns the notification dictionary, so the
            // AddRange, transaction and Enqueue steps below cover only notifications created by
            // this call.
            var notifications = existingNotificationDict != null
                ? new List<Notification>()
                : await notificationService.CreateNotificationsAsync(notificationsDict);

            // Despite the name, these are the ids of PENDING flow actions, not document ids. The
            // query is lazy and runs when CreateAsync enumerates it.
            IEnumerable<Guid> documentsIdsToSchedulePendingReminder = documentList
                .SelectMany(d => d.FlowActions)
                .Where(f => f.Status == ActionStatus.Pending)
                .Select(f => f.Id);

            await reminderService.CreateAsync(documentsIdsToSchedulePendingReminder, subscription);

            // Observers are notified only for regular creations whose notifications are handled
            // here. observers is the CSV aggregate when a CSV applied.
            if (observers?.Count > 0 && existingNotificationDict == null && importedModel == null)
            {
                notifications.AddRange(await notificationService.NotifyAddedObserversAsync(documentList));
            }

            List<DocumentFile>? envelopeFiles = null;
            if (isEnvelope)
            {
                // There is exactly one document here, because files was replaced by the single
                // combined file.
                var envelopeDocument = documentList.First();

                var envelopeFilesDictionary = await buildFilesDictionaryAsync(
                    documentFiles!.ConvertAll(d => d.File),
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    subscription.Id,
                    true);
                envelopeFiles = await documentFileRepository.CreateAsync(
                    envelopeDocument,
                    currentAgent,
                    DocumentFileTypes.EnvelopePart,
                    documentFiles,
                    envelopeFilesDictionary);

                // An envelope gets a single transaction. Imports create none.
                await transactionService.CreateEnvelopeAsync(envelopeDocument);
            }
            else if (importedModel == null)
            {
                await transactionService.CreateDocumentsAsync(documentList);
            }

            await notificationService.CreateNotificationTransactionsAsync(
                transactionService,
                subscription,
                notifications,
                currentAgent);

            // This single save commits documents, versions, signers, reminders and transactions
            // together.
            await dbContext.SaveChangesAsync();

            // All notifications must be enqueued after transaction commit to prevent previous job completion before notification HasTransaction property update
            notifications.ForEach(n => jobScheduler.Enqueue(n));

            if (scheduleUsersAccessJob)
            {
                enqueueUsersAccessJob(
                    details,
                    folder,
                    documentList.ConvertAll(d => d.Id));
            }

            // The expiration job needs both a date and the flag. The flag also gates the created
            // webhook below.
            if (documentsExpirationDate.HasValue && scheduleExpirationJob)
            {
                var documentsId = documentList.ConvertAll(d => d.Id);
                await scheduleExpireDocumentsJobAsync(
                    documentsId,
                    documentsExpirationDate.Value);
            }

            var hasWebhooks = await webhookService.HasWebhooksAsync(subscription);

            if (hasWebhooks && scheduleExpirationJob)
            {
                await enqueueDocumentsCreatedWebhookJobAsync(
                    documentList.ConvertAll(d => d.Id),
                    subscription);
            }

            var response = new CreateDocumentsResponse
            {
                Results = results,
                RectifiedParticipants = rectifiedParticipants,
                EnvelopeFiles = envelopeFiles?.ConvertAll(
                    df => mc.ToModel(df))
            };

            return response;
        }
    }
}
