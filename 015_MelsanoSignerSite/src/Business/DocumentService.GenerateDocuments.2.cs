/*
 * Turns each row of a CSV data file into its own PDF by filling either a stored template or an
 * uploaded PDF form, stores each PDF in blob storage, and then creates signing documents from
 * them. Progress is written to a DocumentGeneration record as its status moves through
 * Initializing, Creating and Created, or to Error if anything outside the per-document try blocks
 * throws. Documents are created in configured batch sizes, or one at a time when rows carry their
 * own participants. A single notification dictionary is filled by every creation call and sent in
 * batches at the end. Request validation for single document creation sits alongside.
 */
using Hangfire;
using HtmlAgilityPack;
using Melsano.Commons;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.SmsSender;
using Melsano.Pki.Pades;
using Melsano.Pki.Stores;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.DocumentSignature;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Participants;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Api.Webhooks.Models;
using Melsano.Signer.Site.Business.EntityProviders;
using Melsano.Signer.Site.Business.Filters;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Exceptions;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Properties;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business;


public partial class DocumentService
{
    /// <summary>
    /// Runs the whole generation for one DocumentGeneration row. Every status and counter change is
    /// saved immediately, so progress can be read while the method runs.
    /// </summary>
    public async Task GenerateDocumentsAsync(GenerateDocumentsRequest request, Guid documentGenerationId)
    {
        int documentCreationSize = batchesConfig.Value.NumberDocumentsPerGenerationRound;

        DocumentGeneration generation = await dbContext
            .DocumentGenerations
            .Include(g => g.Subscription)
            .Include(g => g.Agent)
            .Include(g => g.Folder)
            .FirstOrDefaultAsync(g => g.Id == documentGenerationId);

        // With no generation record there is nothing to report progress or errors against, so the
        // method only logs and returns.
        if (generation == null)
        {
            logger.LogError($"DocumentGeneration not found: {documentGenerationId}");
            return;
        }

        // read csv
        try {
            CsvUtilities.CsvFileData csvFileData = await pdfFormService.ReadCsvDataAsync(request.DataFile, false);
            List<Dictionary<string, string>> csvEntries = csvFileData.Entries;

            // The total is stored before any file is produced, so InitializedCount and
            // CompletedCount can later be compared against it.
            generation.TotalDocumentsCount = csvEntries.Count;
            generation.Status = DocumentBatchStatus.Initializing;
            await dbContext.SaveChangesAsync();

            // Get the template bytes
            byte[] templateBytes = null;
            Template template = null;
            // A TemplateId takes precedence over an uploaded TemplateFile. If neither is set, no
            // files are produced and the generation goes straight to Created with no documents.
            if (request.TemplateId.HasValue)
            {
                template = await templateRepository.SelectByIdAsync(request.TemplateId.Value, false, true);
                templateBytes = await blobStorage.GetAsync(BlobStorageFolders.Templates, template.StorageId);
            }
            else if (request.TemplateFile != null)
            {
                templateBytes = await blobStorage.GetAsync(BlobStorageFolders.Uploads, request.TemplateFile.Id);
            }

            List<FileUploadModel> files = new List<FileUploadModel>(csvEntries.Count);
            Dictionary<string, List<TemplateFieldValueDto>> fileFieldValuesDictionary = new Dictionary<string, List<TemplateFieldValueDto>>();

            // These template recipients take their identity from row values, so each row needs its
            // own flow actions. That forces the one-document-at-a-time creation path further down.
            List<TemplateRecipientModel> recipientsDefinedByFields = template?.TemplateRecipientsDefinedByKeys ?? new List<TemplateRecipientModel>();
            bool hasDefinedByFieldsParticipants = recipientsDefinedByFields.Any();

            // Holds one entry per CSV row. Rows are processed in order, so Insert(i, ...) appends
            // and keeps index i aligned with csvEntries and files.
            List<List<FlowActionCreateModel>> byFieldsFlowActions = hasDefinedByFieldsParticipants ? new List<List<FlowActionCreateModel>>(csvEntries.Count) : null;

            if (request.TemplateId.HasValue && template != null) {
                // One stream over the template bytes is shared by every row's fill call.
                using (MemoryStream templateStream = new MemoryStream(templateBytes)) {
                    var templateFields = template.TemplateFields; 
                    for (var i = 0; i < csvEntries.Count; i++)
                    {
                        //Collection of all template fields values from the files
                        var entry = csvEntries[i];
                        Dictionary<string, string> entryFieldValues = new Dictionary<string, string>();
                        List<TemplateFieldValueDto> fileFieldValues = new List<TemplateFieldValueDto>();
                        // Every template field gets a value for filling, with an empty string when
                        // the row lacks that column. Only columns actually present are recorded as
                        // field values. Example: fields Name and City with a row holding only
                        // Name=Ana gives fill values {Name: Ana, City: ""} but one recorded value,
                        // for Name.
                        foreach(var field in templateFields) {
                            var key = field.Key;
                            var value = string.Empty;
                            if(entry.ContainsKey(key)) {
                                value = entry[key];
                                fileFieldValues.Add(new TemplateFieldValueDto() {
                                    FieldId = field.Id,
                                    Value = value
                                });
                            }    
                            entryFieldValues[key] = value;
                        }

                        if (hasDefinedByFieldsParticipants)
                        {
                            // The "files[i]" path ties any validation error to the CSV row that
                            // caused it.
                            byFieldsFlowActions.Insert(i, await templateValidationService.ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync(
                                $"files[{i}]", template, entry, recipientsDefinedByFields));
                        }

                        // The index prefix is added only when the template has no NameTemplate.
                        // Example: the first row of a template without one gets a name starting
                        // with "1 - ".
                        var file = createGeneratedFileUploadModel(entry, templateService.GetDocumentName(template, entryFieldValues), i, string.IsNullOrEmpty(template.NameTemplate));

                        using (MemoryStream filledTemplateStream = await templateService.FillFieldsFileAsync(templateStream, entryFieldValues))
                        {
                            await blobStorage.PutAsync(BlobStorageFolders.Uploads, file.Id, filledTemplateStream);
                        }
                        files.Add(file);
                        // Keyed by the file's freshly generated Id, which is how
                        // CreateInternalAsync later links these values to the created document.
                        fileFieldValuesDictionary.Add(file.Id, fileFieldValues);
                        generation.InitializedCount = i + 1;
                        // Saving after every row makes progress visible per row. An exception here
                        // aborts the whole generation through the outer catch, leaving files
                        // already uploaded in storage.
                        await dbContext.SaveChangesAsync();
                    }
                }
            }
            else if(request.TemplateFile != null) {
                //PdfForm flow
                PdfTemplateFields templateFields = pdfFormService.ReadPdfFormFields(templateBytes);
                // Gives signature flow actions that have no pre-positioned marks a signature field
                // from the PDF form. These objects belong to request.FlowActions, so the marks
                // travel with the request into every CreateInternalAsync call.
                if (request.FlowActions != null) {
                    List<FlowActionCreateModel> emptyPrePostionFlowActions = request.FlowActions.FindAll(fa => fa.Type == FlowActionType.Signature && (fa.PrePositionedMarks == null || !fa.PrePositionedMarks.Any()));
                    // If there is exactly one unplaced signature action and exactly one signature
                    // field, they are paired whatever the field's name.
                    if (emptyPrePostionFlowActions.Count == 1 && templateFields.SignatureFields.Count == 1) {
                        emptyPrePostionFlowActions[0].PrePositionedMarks = new List<PrePositionedDocumentMarkModel>() { templateFields.SignatureFields.First().Value };
                    } else {
                        foreach (var flowAction in emptyPrePostionFlowActions) {
                            // Otherwise a field is matched when its name equals the action user's
                            // Identifier. It is then removed so no second action can take the same
                            // field.
                            if (templateFields.SignatureFields.TryGetValue(flowAction.User.Identifier, out var signatureField)) {
                                flowAction.PrePositionedMarks = new List<PrePositionedDocumentMarkModel>() { signatureField };
                                templateFields.SignatureFields.Remove(flowAction.User.Identifier);
                            }
                        }
                    }
                }

                for (var i = 0; i < csvEntries.Count; i++) {
                    // The includeIndex default applies here, so every PDF-form document is named
                    // "n - " plus the template name unless the row supplies a [filename] value.
                    FileUploadModel file = createGeneratedFileUploadModel(csvEntries[i], request.TemplateFile.Name, i);
                    // Open a stream to write the filled PDF
                    using (Stream blobOutput = await blobStorage.OpenWriteAsync(BlobStorageFolders.Uploads, file.Id))
                    {
                        // The filled form goes straight into the blob write stream, without an
                        // in-memory copy.
                        pdfFormService.FillPdfForm(templateBytes, templateFields.TextFields, csvEntries[i], templateFields.Tooltips, blobOutput);
                    }
                    // Add the created file
                    files.Add(file);
                    generation.InitializedCount = i + 1;
                    await dbContext.SaveChangesAsync();
                }
            }

            // Per-row flow data is read from the same entries, so csvFlowData[k] belongs to
            // files[k].
            List<CsvFlowDataDto> csvFlowData = CsvUtilities.GetFlowDataFromCsv(csvEntries, logger);
            generation.Status = DocumentBatchStatus.Creating;
            await dbContext.SaveChangesAsync();

            // If even one row carries its own flow data, every row uses the one-at-a-time path.
            bool hasDocumentSpecificCsvFlow = csvFlowData.Any(d => d.HasData);

            // Shared across all CreateInternalAsync calls so each user's notifications from every
            // created document build up in one collection. They are sent only after creation ends.
            Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> notificationDict = new();
            List<Guid> docIds = new();
            // The counter advances inside the body. Example: 25 files with a batch size of 10
            // gives parts of 10, 10 and 5.
            for (var completedCount = 0; completedCount < files.Count;)
            {            
                int partSize = Math.Min(documentCreationSize, files.Count - completedCount);
                int savedCount = 0;
                CreateDocumentsResponse docsResponse;
                // The batch path sends the whole part in one call. If that call fails, none of the
                // part counts as saved, yet completedCount still moves past it, so those rows are
                // skipped.
                if (!hasDocumentSpecificCsvFlow && !hasDefinedByFieldsParticipants)
                {
                    // Create and save the part document
                    try {

                        docsResponse = await CreateInternalAsync(request, files.GetRange(completedCount, partSize), null, generation.Subscription, generation.Folder, generation.Agent, null, false, request.Attachments, notificationDict, null, false, null, template, fileFieldValuesDictionary);
                        savedCount = partSize;
                        docIds.AddRange(docsResponse.Results.ConvertAll(r => r.DocumentId));
                    } catch (Exception ex) {
                        logger.LogError(ex, "Error creating {2} documents for index {1} in generation {0}", documentGenerationId, completedCount, partSize);
                        // Dropping every tracked entity except the generation discards the failed
                        // call's pending changes. The next SaveChangesAsync then does not retry
                        // them, while generation progress can still be saved.
                        dbContext.DetachEntities(e => e.Entity != generation);
                    }

                    completedCount += partSize;
                } else {
                    // Rows still go in chunks of partSize, so CompletedCount is saved once per
                    // chunk rather than per row.
                    var completeLimit = completedCount + partSize;
                    while (completedCount < completeLimit) {
                        try {
                            // Copies the request's actions so the row-specific ones are not added
                            // to the shared list. The order is request actions, then field-defined
                            // participants, then CSV flow actions.
                            var currentFlowActions = new List<FlowActionCreateModel>(request.FlowActions ?? Enumerable.Empty<FlowActionCreateModel>());
                            if (hasDefinedByFieldsParticipants)
                            {
                                currentFlowActions.AddRange(byFieldsFlowActions[completedCount]);
                            }
                            if (hasDocumentSpecificCsvFlow)
                            {
                                currentFlowActions.AddRange(csvFlowData[completedCount].FlowActions);
                            }
                            var currentObservers = request.Observers.Concat(csvFlowData[completedCount].Observers).ToList();
                            var currentNotifiedEmails = request.NotifiedEmails.Concat(csvFlowData[completedCount].NotifiedEmails).ToList();
                            var subRequest = new CreateDocumentDetails(request, currentFlowActions, currentObservers, currentNotifiedEmails);

                            var singleFiles = new List<FileUploadModel>();
                            singleFiles.Add(files[completedCount]);

                            docsResponse = await CreateInternalAsync(subRequest, singleFiles, null, generation.Subscription, generation.Folder, generation.Agent, null, false, request.Attachments, notificationDict, null, false, null, template, fileFieldValuesDictionary);

                            // Only successful documents are counted. A failed row is logged, its
                            // changes are detached, and the loop moves on to the next row.
                            savedCount++;
                            docIds.AddRange(docsResponse.Results.ConvertAll(r => r.DocumentId));
                        } catch (Exception ex) {   
                            logger.LogError(ex, "Error creating document for index {1} in generation {0}", documentGenerationId, completedCount);
                            dbContext.DetachEntities(e => e.Entity != generation);
                        }
                        
                        completedCount++;
                    }
                }

                // CompletedCount counts successes only, so it can end below TotalDocumentsCount
                // when rows failed.
                generation.CompletedCount += savedCount;
                await dbContext.SaveChangesAsync();
            }

            // Done
            generation.Status = DocumentBatchStatus.Created;
            await dbContext.SaveChangesAsync();

            if (template != null) {
                await templateService.UpdateTotalCreatedAsync(template.Id);
            }

            // Expiration jobs and the webhook below cover only documents that were actually
            // created, as collected in docIds.
            if (request.ExpirationDate.HasValue) {
                var expirationDateOffset = getExpirationDate(request.ExpirationDate.Value);
                await scheduleExpireDocumentsJobAsync(docIds, expirationDateOffset);
            }

            // The webhook job is queued only when the subscription has stored webhook settings.
            if (!string.IsNullOrEmpty(generation.Subscription.WebhookSettingsJsonStorageId)) {
                await enqueueDocumentsCreatedWebhookJobAsync(docIds, generation.Subscription);
            }

            // Notifications go out after the generation is marked Created. Batch failures are
            // handled inside, so they do not turn the status into Error.
            await prepareAndSendNotificationsAsync(documentGenerationId, notificationDict);
        } catch (Exception ex) {
            // Documents created before the failure remain. The generation is detached from
            // nothing, so its Error status can still be saved.
            logger.LogError(ex, "Error in DocumentGeneration {0}", documentGenerationId);            
            dbContext.DetachEntities(e => e.Entity != generation);
            generation.Status = DocumentBatchStatus.Error;
            await dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// A non-blank [filename] column overrides the generated name. Otherwise the 1-based row number
    /// is prefixed when requested: the third row gets "3 - " before the template name.
    /// </summary>
    private FileUploadModel createGeneratedFileUploadModel(Dictionary<string, string> dataItem, string templateFileName, int index, bool includeIndex = true)
    {
        string fileName = dataItem.GetValueOrDefault("[filename]");
        if (string.IsNullOrWhiteSpace(fileName))
        {
            if (includeIndex)
                fileName = $"{index + 1} - {templateFileName.RemoveFileExtension()}";
            else
                fileName = templateFileName;
        }
        return createFileUploadModel(fileName);
    }

    private FileUploadModel createFileUploadModel(string displayName)
    {
        // Each call makes a new GUID Id, which also serves as the blob key. Name is the display
        // name plus ".pdf", and the content type is always PDF.
        return new FileUploadModel()
        {
            Id = Guid.NewGuid().ToString(),
            ContentType = "application/pdf",
            DisplayName = displayName,
            Name = $"{displayName}.pdf",
        };
    }

    /// <summary>
    /// Works through the collected notifications in batches sized by configuration. Example: 250
    /// users with a size of 100 gives batches of 100, 100 and 50. The index advances even after a
    /// failure, so a failing batch is skipped rather than retried.
    /// </summary>
    private async Task prepareAndSendNotificationsAsync(Guid documentGenerationId, Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> notificationDict)
    {
        int notificationCreationSize = batchesConfig.Value.NumberNotificationsCreatedPerRound;

        for (int index = 0; index < notificationDict.Count;)
        {
            int partSize = Math.Min(notificationCreationSize, notificationDict.Count - index);
            var notificationDictPart = notificationDict.Skip(index).Take(partSize).ToList();

            try
            {
                // Create all notifications and enqueue jobs to send them
                List<Notification> notifications = await notificationService.CreateNotificationsAsync(notificationDictPart, false, false);
                await dbContext.SaveChangesAsync();
                // Send jobs are queued only after the notifications were saved, so each job refers
                // to a stored notification.
                notifications.ForEach(n => jobScheduler.Enqueue(n));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error in DocumentGeneration {documentGenerationId} when creating notifications");
            }
            finally
            {
                // Runs whether or not the batch succeeded. Notifications from a failed batch can
                // therefore never be saved by a later SaveChangesAsync.
                dbContext.DetachEntities(e => e.Entity is Notification);
            }

            index += partSize;
        }
    }

    /// <summary>
    /// Problems are recorded as model errors on business rather than thrown, so all violations in
    /// one request are gathered together.
    /// </summary>
    private async Task validateCreateDocumentAsync(CreateDocumentRequest request, Guid? subscriptionId = null) {
        bool hasCadesSignableFile = false;
        // Files are checked only when no template is used.
        if (!request.TemplateId.HasValue) {
            fileValidatorService.ValidateDocumentFiles(nameof(request.Files), request.Files);
            // A file counts as CAdES-signable when any file has an XML content type and
            // ForceCadesSignature is false.
            hasCadesSignableFile = request.Files.Any(f => Constants.MimeTypes.Xml.Contains(f.ContentType)) && !request.ForceCadesSignature;
            if (request.Files.Count < 1) {         
                business.AddModelError(nameof(request.Files), "At least one file is required.");
            }     
        }

        if (request.Attachments != null) {
            fileValidatorService.ValidateDocumentFiles(nameof(CreateDocumentRequest.Attachments), request.Attachments);
        }

        // With a template, hasCadesSignableFile stays false, so any XmlNamespaces value is
        // rejected.
        if (!hasCadesSignableFile && request.XmlNamespaces != null) {
            business.AddModelError(nameof(request.XmlNamespaces), "This parameter is only supported when at least one file has the content type text/xml or application/xml and the ForceCadesSignature is false");
        }

        if (request.IsEnvelope) {
            if (request.AreFilesScanned) {                
                business.AddModelError(nameof(request.AreFilesScanned), "The envelope cannot contain scanned files.");
            }
            validateCreateEnvelopeRequest(request, false);
        }        

        // File Ids are passed as null when Files is null. Whether a participants data file is
        // present is passed as a flag.
        await validateCreateDocumentDetailsAsync(request, hasCadesSignableFile, request.AreFilesScanned, request.Files?.ConvertAll(f => f.Id),  request.IsEnvelope, request.ParticipantsDataFile != null, subscriptionId);
    }
}
