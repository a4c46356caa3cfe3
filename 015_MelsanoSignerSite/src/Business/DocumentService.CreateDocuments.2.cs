/*
 * Turns uploaded files into pending or concluded signature documents and returns one result per
 * created document. Input files are first normalised: converted to PDF/A, merged into a single
 * envelope PDF when an envelope name is given, or paired with per-file participants read from a
 * CSV stream. Participants are resolved once for all files. A Document with its flow actions,
 * first pending step, events, attachments, version row and template values is then built for each
 * file. All entities stay tracked in dbContext until one SaveChangesAsync at the end, and only
 * after that save are notifications sent and background jobs enqueued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Hangfire;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Returns one CreateDocumentResult per file that survives normalisation, the participants
        /// as rectified against existing users, and the envelope part files when an envelope was
        /// built.
        /// </summary>
        public async Task<CreateDocumentsResponse> CreateAsync(List<FileUploadModel> files,
            CreateDocumentDetailsRequest details,
            Subscription subscription, Agent currentAgent, Stream participantsDataFile, Folder folder = null,
            Template template = null, Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> existingNotificationDict = null,
            bool scheduleExpirationJob = false, bool areFilesScanned = false, string envelopeName = null,
            Dictionary<string, (BlobInfo, string)> filesDictionary = null,
            Dictionary<string, List<TemplateFieldValueDto>> fileFieldValuesDictionary = null,
            List<Api.SignatureConfirmationRequest> xmlNamespaces = null,
            List<AttachmentFileUploadModel> attachments = null)
        {
            // A non-null importRequest switches to the import path: the source id may be kept,
            // dates come from the request, the document starts concluded, evidences are stored,
            // and a DocumentImported event replaces DocumentCreated.
            var importRequest = details as ImportDocumentRequest;

            // Filled only on the envelope path, with one entry per original file that was merged;
            // it later becomes the EnvelopePart rows of the single envelope document.
            List<DocumentFileDto> templateDocumentFileDtoList = null;
            // True when an envelope name is given, meaning every file is merged into one PDF that
            // yields exactly one Document with IsEnvelope set.
            var cleanEnvelopeName = !string.IsNullOrEmpty(envelopeName);
            // Computed once here, so every document created in this call shares the same
            // expiration date.
            var expirationDate = details.ExpirationDate.HasValue ? getExpirationDate(details.ExpirationDate.Value) : (DateTimeOffset?)null;

            if (importRequest == null)
            {
                // Imported documents skip timestamp validation.
                validateTimestampSettings(details, files, subscription);
            }

            var flowActions = details.FlowActions;
            var observers = details.Observers;
            CombinedCsvFlowDataDto combinedFileData = null;

            if (template != null)
            {
                // A template overrides the PDF/A choice from the request by writing into the
                // caller's details object, so the branches below follow the template's settings.
                details.ConvertToPdfA = template.ConvertToPdfA;
                details.PdfAProfile = template.PdfAProfile;
            }

            // On the envelope path conversion is deferred until after merging, so only the
            // combined file is converted and nothing is converted twice.
            if (details.ConvertToPdfA && !cleanEnvelopeName)
            {
                files = await convertFilesToPdfAAsync(files, mapPdfAProfile(details.PdfAProfile));
            }

            if (cleanEnvelopeName)
            {
                (templateDocumentFileDtoList, var combinedPdfFile) = await combinePdfInBlobAsync(files, envelopeName);

                if (details.ConvertToPdfA)
                {
                    files = await convertFilesToPdfAAsync(new List<FileUploadModel> { combinedPdfFile}, mapPdfAProfile(details.PdfAProfile));
                }
                else
                {
                    // The upload list becomes a single item, so the loop below runs once and
                    // newDocuments.First() later refers to the envelope document.
                    files = new List<FileUploadModel> { combinedPdfFile };
                }
            }

            else if (participantsDataFile != null)
            {
                // The CSV is read only when no envelope is built; if parsing reports failure, the
                // flow actions and observers from details are used unchanged.
                var (success, csvFlowDataDtoList) = await getFlowDataFromCsvAsync(participantsDataFile, details);

                if (success)
                {
                    business.EnsureValidModel();
                    // The combined data holds per-file flow data keyed by file name, plus the
                    // union of all actions and observers, which feeds participant resolution
                    // below.
                    combinedFileData = validateAndBuildCsvFileFlowData(details, files, csvFlowDataDtoList);
                    flowActions = combinedFileData.AllFlowActions;
                    observers = combinedFileData.AllObservers;
                }
            }

            // Participants for every file are found or created in one pass, so a person appearing
            // in several files maps to the same user.
            var participantsDictionary = await flowActionService.FindOrCreateParticipantsUserAsync(flowActions,
                observers, subscription, details.DisablePendingActionNotifications);
            var rectifiedParticipants = await rectifyParticipantsByUserAsync(flowActions, observers, participantsDictionary);

            // A caller-supplied dictionary skips building blob entries here; either way it maps
            // file.Id to the blob info and blob name used for each document.
            if (filesDictionary == null)
            {
                filesDictionary = await buildFilesDictionaryAsync(files, details.FlowActions, details.Type,
                    details.AdditionalInfo, combinedFileData, details.Tags, details.NotaryType, subscription.Id);
            }

            var result = new List<CreateDocumentResult>();
            var newDocuments = new List<Document>();

            // Built once and reused for every document, so each created document receives the same
            // attachments.
            var attachmentsDictionary = attachments == null
                ? null
                : await attachmentService.BuildAttachmentsDictionaryAsync(attachments);

            // When the caller passes its own dictionary, notifications accumulate there and are
            // not created or sent by this method (see the empty list below).
            var notificationDict = existingNotificationDict ?? new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();
            var signerDictionary = new Dictionary<string, Entities.Signer>();

            if (areFilesScanned)
            {
                // For scanned files each file gets its own external-signature signer, looked up by
                // file.Key; a file without an entry in the participants dictionary raises
                // KeyNotFoundException.
                var participantUsersDictionary = await buildSignerParticipantsDictionaryAsync(files);

                foreach (var file in files)
                {
                    signerDictionary[file.Key] = await buildExternalSignatureSignerAsync(participantUsersDictionary[file.Key]);
                }
            }

            foreach (var file in files)
            {
                // Defaults come from the request and are replaced by the CSV entry for this file;
                // the CSV data must contain the file's Name or the lookup throws.
                var currentFlowActions = details.FlowActions;
                var currentObservers = details.Observers;
                var currentNotifiedEmails = details.NotifiedEmails;

                if (combinedFileData != null)
                {
                    var currentFileData = combinedFileData.FileDictionary[file.Name];
                    currentFlowActions = currentFileData.FlowActions;
                    currentObservers = currentFileData.Observers;
                    currentNotifiedEmails = currentFileData.NotifiedEmails;
                }

                var blobInfo = filesDictionary[file.Id].Item1;
                var blobName = filesDictionary[file.Id].Item2;

                var document = new Document
                {
                    Id = Guid.NewGuid(),
                    Name = file.DisplayName,
                    Key = blobName,
                    Filename = file.Name,
                    FileSize = blobInfo.Length,
                    MimeType = file.ContentType,
                    ChecksumMd5 = blobInfo.Checksum,
                    FileStorageId = blobInfo.Name,
                    SignedDocument = new SignedDocument(),
                    Status = DocumentStatus.Pending,
                    IsDeleted = false,
                    CreatedBy = currentAgent,
                    CreatedById = currentAgent.Id
                };

                document.FolderId = folder?.Id;
                // Both dates start at the current time and are overwritten on the import path.
                document.CreationDate = DateTimeOffset.Now;
                document.UpdateDate = DateTimeOffset.Now;
                document.ExpirationDate = expirationDate;
                document.Subscription = subscription;
                document.SubscriptionId = subscription.Id;
                document.Type = details.Type;
                document.AccessValidationType = details.AccessValidationType;
                document.Description = details.Description.TrimAndCheckEmpty();
                document.ForceCadesSignature = details.ForceCadesSignature;
                document.IsScanned = areFilesScanned;
                document.Version = 1;
                document.IsEnvelope = cleanEnvelopeName;
                document.DocumentTags = documentTagRepository.Create(details.Tags);
                document.SignatureType = details.SignatureType;
                // SecurityContextId is kept only for StandardWithSecurityContext and is null for
                // every other signature type.
                document.SecurityContextId = details.SignatureType == SignatureTypes.StandardWithSecurityContext ? details.SecurityContextId : null;
                document.TemplateId = template?.Id;
                document.DisableNotifications = details.DisableNotifications;
                document.TimestampEnabled = details.TimestampEnabled;

                if (importRequest != null)
                {
                    // The source id is reused only when MaintainDocumentId is set and the string
                    // parses as a Guid; otherwise the new Guid assigned above stays.
                    if (importRequest.MaintainDocumentId && Guid.TryParse(importRequest.SourceDocumentId, out Guid sourceDocumentId))
                    {
                        document.Id = sourceDocumentId;
                    }
                    // A missing import creation date falls back to the update date.
                    document.CreationDate = importRequest.CreationDate ?? importRequest.UpdateDate;
                    document.UpdateDate = importRequest.UpdateDate;

                    await setSignedDocumentAndConcludedStatusAsync(document, importRequest.SignedDocument.Id);

                    // Must run after setSignedDocumentAndConcludedStatusAsync so the import's
                    // update date overrides whatever date that call set.
                    document.SignedDocument.Date = importRequest.UpdateDate;

                    // Evidence storage ids and SHA-256 values are written back into the import's
                    // flow actions before AddActions consumes them below.
                    foreach (var flowAction in importRequest.FlowActions)
                    {
                        if (flowAction.Type == FlowActionType.Approve && (flowAction.Evidences != null || flowAction.EvidencesBytes != null))
                        {
                            var (evidencesFileStorageId, evidencesSha256) =
                                await saveEvidencesFileAsync(flowAction.Evidences, flowAction.EvidencesBytes);

                            flowAction.EvidencesSha256 = evidencesSha256;
                            flowAction.EvidencesStorageId = evidencesFileStorageId;
                        }
                        else if (flowAction.Type == FlowActionType.SignRule && flowAction.SignRuleUsersInfo != null)
                        {
                            foreach (var action in flowAction.SignRuleUsersInfo)
                            {
                                if (action.Evidences != null || action.EvidencesBytes != null)
                                {
                                    var (evidencesFileStorageId, evidencesSha256) =
                                        await saveEvidencesFileAsync(action.Evidences, action.EvidencesBytes);

                                    action.EvidencesSha256 = evidencesSha256;
                                    action.EvidencesStorageId = evidencesFileStorageId;
                                }
                            }
                        }
                        else
                        {
                            // Approve actions without evidences, SignRule actions without user
                            // info, and every other type have their evidence references cleared.
                            flowAction.EvidencesSha256 = null;
                            flowAction.EvidencesStorageId = null;
                        }
                    }

                    // Imported envelope parts are uploaded and stored as document files, and the
                    // document is marked as an envelope regardless of envelopeName.
                    if (importRequest.EnvelopeFiles != null && importRequest.EnvelopeFiles.Count > 0)
                    {
                        document.IsEnvelope = true;

                        var envelopeFiles = importRequest.EnvelopeFiles.ConvertAll(d => d as FileUploadModel);

                        var envelopeFilesDictionary = await buildFilesDictionaryAsync(envelopeFiles, null, null, null, null, null, null, null);
                        await documentFileRepository.ImportEnvelopeFilesAsync(importRequest.EnvelopeFiles,
                            document, currentAgent, envelopeFilesDictionary);
                    }
                }

                if (currentNotifiedEmails != null && currentNotifiedEmails.Count > 0)
                {
                    var notifiedEmailsData = buildNotifiedEmailsData(currentNotifiedEmails, details.NotifiedEmailsData);
                    document.NotifiedEmailsJsonStorageId = await jsonService.UpdateDocumentNotifiedEmailsJsonAsync(
                        document.NotifiedEmailsJsonStorageId, notifiedEmailsData);
                }

                // Namespaces are stored only for XML content types, keyed by the new document id.
                if (xmlNamespaces != null && Constants.MimeTypes.Xml.Contains(file.ContentType))
                {
                    await xmlNamespaceRepository.CreateAsync(document.Id, xmlNamespaces);
                }

                // The ICP-Brasil Telrivik type yields an external flow only while that type is
                // enabled in configuration; a notary type always yields one.
                if (details.Type == DocumentTypes.ICP_Brasil_Telrivik && documentTypesConfig.IsDocumentTypeEnabled(DocumentTypes.ICP_Brasil_Telrivik))
                {
                    document.HasExternalFlow = true;
                }

                if (details.NotaryType.HasValue)
                {
                    document.HasExternalFlow = true;
                    document.NotaryType = details.NotaryType;
                }

                if (importRequest != null)
                {
                    // Imports take flow actions from the import request but observers from
                    // details, never from CSV data.
                    flowActionService.AddActions(document, importRequest.FlowActions, details.Observers,
                        participantsDictionary, currentAgent, file.Id);
                }
                else
                {
                    flowActionService.AddActions(document, currentFlowActions, currentObservers, participantsDictionary,
                        currentAgent, file.Id);
                }
                
                // Runs after every action is added and before the scanned signer is appended.
                removeEmptySteps(document);

                if (areFilesScanned)
                {
                    // The scanned file's signer is appended after the regular actions; if it is
                    // the only action, the document is concluded immediately.
                    var firstSigner = signerDictionary[file.Key];
                    dbContext.Signers.Add(firstSigner);
                    document.FlowActions.Add(firstSigner);

                    if (document.FlowActions.Count == 1)
                    {
                        await setSignedDocumentAndConcludedStatusAsync(document, file.Id);
                    }
                }

                // The lowest step becomes pending; for steps {1, 1, 2}, step 1 is activated. Min
                // throws on an empty sequence, so a non-concluded document needs at least one flow
                // action here.
                if (!document.IsConcluded)
                {
                    var minimumStep = document.FlowActions.Select(fa => fa.Step).Min();
                    // The last argument tells the callee whether the notification dictionary
                    // belongs to the caller.
                    setStepPendingAndCreateNotifications(document, minimumStep, notificationDict
                        , details.DisablePendingActionNotifications, existingNotificationDict != null);
                }

                if (importRequest == null)
                {
                    business.AddEvent(EventTypes.DocumentCreated, document, buildOverridesEventDetails(details.Overrides));
                }
                else
                {
                    await business.AddEventAsync(EventTypes.DocumentImported, document, document.CreatedBy);
                }

                // Validation runs inside the loop, before anything is saved, because
                // SaveChangesAsync is called only after every document is built.
                validateMaxSignersPerDocument(document.FlowActions, document.SignatureType);

                if (importRequest == null)
                {
                    // Telrivik step exclusivity is checked only for newly created documents, not
                    // imports.
                    flowActionService.ValidateTelrivikStepExclusivity(document.FlowActions);
                }

                newDocuments.Add(document);

                var createAttachmentResultDto = await attachmentService.CreateAsync(document, attachments, document.CreatedBy, attachmentsDictionary);

                result.Add(new CreateDocumentResult
                {
                    UploadId = file.Id,
                    DocumentId = document.Id,
                    Attachments = mc.ToModel(createAttachmentResultDto)
                });

                // Records the initial file as version 1, copying the document's storage id,
                // checksum, name, size and type.
                var documentVersion = new DocumentVersion
                {
                    Id = Guid.NewGuid(),
                    Version = document.Version,
                    DocumentId = document.Id,
                    FileStorageId = document.FileStorageId,
                    ChecksumMd5 = document.ChecksumMd5,
                    CreationDate = document.CreationDate,
                    Filename = document.Filename,
                    FileSize = document.FileSize,
                    MimeType = document.MimeType
                };

                dbContext.DocumentVersions.Add(documentVersion);

                // Template field values are matched by upload id, and empty values are not stored.
                if (fileFieldValuesDictionary != null && fileFieldValuesDictionary.ContainsKey(file.Id))
                {
                    foreach (var fieldValueDto in fileFieldValuesDictionary[file.Id])
                    {
                        if (!String.IsNullOrEmpty(fieldValueDto.Value))
                        {
                            templateRepository.CreateValue(fieldValueDto.FieldId, fieldValueDto.Value, document);
                        }
                    }
                }
            }

            // Documents are added to the context only after the loop, together in one call.
            await dbContext.Documents.AddRangeAsync(newDocuments);

            // Notifications are created here only when this method owns the dictionary; otherwise
            // the list stays empty for the later steps.
            var notifications = existingNotificationDict == null ? await notificationService.CreateNotificationsAsync(notificationDict)
                : new List<Notification>();

            // Collects the ids of actions in Requested status across all new documents; the query
            // is lazy and is evaluated inside the reminder service.
            var firstSteps = newDocuments.SelectMany(d => d.FlowActions).Where(f => f.Status == ActionStatus.Requested)
                .Select(f => f.Id);

            await reminderService.CreateAsync(firstSteps, subscription);

            // Observer notifications go out only for fresh creations that own their notifications;
            // observers may be the CSV union rather than the request's list.
            if (observers?.Count > 0 && existingNotificationDict == null && importRequest == null)
            {
                notifications.AddRange(await notificationService.NotifyAddedObserversAsync(newDocuments));
            }

            List<DocumentFile> templateDocumentFiles = null;

            if (cleanEnvelopeName)
            {
                // The envelope path produced exactly one document, so the part files are linked to
                // it as EnvelopePart entries, with overwriteKey passed as true.
                var document = newDocuments.First();
                var templateFiles = templateDocumentFileDtoList.ConvertAll(d => d.File);

                var filesDict = await buildFilesDictionaryAsync(templateFiles, null,
                    null, null, null, null, null, subscription.Id, overwriteKey: true);

                templateDocumentFiles = await documentFileRepository.CreateAsync(document, currentAgent, DocumentFileTypes.EnvelopePart,
                    templateDocumentFileDtoList, filesDict);

                await transactionService.CreateEnvelopeAsync(document);
            }
            else if (importRequest == null)
            {
                // Imports create no document transactions.
                await transactionService.CreateDocumentsAsync(newDocuments);
            }

            await notificationService.CreateNotificationTransactionsAsync(transactionService, subscription, notifications, currentAgent);

            // The single save commits documents, versions, signers, events and notifications
            // together; sending happens afterwards, so users are only notified once the save has
            // succeeded.
            await dbContext.SaveChangesAsync();
            notifications.ForEach(n => notificationService.NotifyUserByChannel(n));

            // A newly created folder (name given, no existing id) gets a folder-wide access
            // update, which requires folder to be non-null; otherwise access is refreshed per
            // created document.
            if (details.NewFolderName != null && details.FolderId == null)
            {
                jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder.Id, JobCancellationToken.Null));
            }
            else
            {
                jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsers(newDocuments.Select(d => d.Id), JobCancellationToken.Null));
            }

            // The expiration job is scheduled only when a date exists and the caller requested
            // scheduling.
            if (expirationDate.HasValue && scheduleExpirationJob)
            {
                var documentIds = newDocuments.ConvertAll(d => d.Id);
                await scheduleExpireDocumentsJobAsync(documentIds, expirationDate.Value);
            }

            // The created-documents webhook is gated by the same scheduleExpirationJob flag, as
            // well as by the subscription having webhook settings.
            if (!string.IsNullOrEmpty(subscription.WebhookSettingsJsonStorageId) && scheduleExpirationJob)
            {
                var documentIds = newDocuments.ConvertAll(d => d.Id);
                await enqueueDocumentsCreatedWebhookJobAsync(documentIds, subscription);
            }

            // EnvelopeFiles stays null unless an envelope was built.
            return new CreateDocumentsResponse
            {
                Results = result,
                RectifiedParticipants = rectifiedParticipants,
                EnvelopeFiles = templateDocumentFiles?.ConvertAll(d => mc.ToModel(d))
            };
        }
    }
}
