/*
 * Generates a batch of PDF documents from CSV rows by filling either a stored template or an
 * uploaded PDF form for each row, then creates signer documents from those files and notifies
 * participants. GenerateDocumentsAsync loads the DocumentGeneration record and fills and uploads
 * one file per row, advancing InitializedCount. It then creates documents in rounds of the
 * configured size, advancing CompletedCount, and afterwards schedules expiration, enqueues
 * webhooks and hands the collected notifications to prepareAndSendNotificationsAsync. Status and
 * progress are saved through the shared dbContext after each step, and failures detach unsaved
 * entities other than the generation so later saves carry only progress.
 * validateCreateDocumentAsync checks a create-document request and records problems as model
 * errors.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.TrustArbitrator;
using Melsano.Datavalid.Api;
using Melsano.Datavalid.Client;
using Melsano.PgccService;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Task = System.Threading.Tasks.Task;
using System.Linq.Expressions;
using Constants = Melsano.Signer.Site.Classes.Constants;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Generate documents based on the information in the request.
    /// </summary>
    /// <param name="request">Parameters for document generation.</param>
    /// <param name="documentGenerationId">Id of the DocumentGeneration</param>
    public async Task GenerateDocumentsAsync(GenerateDocumentsRequest request, Guid documentGenerationId)
    {
        // Number of files given to each creation round, and so the step of the outer creation loop
        // below.
        int documentCreationSize = batchesConfig.Value.NumberDocumentsPerGenerationRound;

        // Subscription, Folder and Agent are loaded with the generation because every
        // CreateInternalAsync call and the webhook check read them from it.
        var generation = await dbContext.DocumentGenerations.Include(g => g.Subscription).Include(g => g.Agent).Include(g => g.Folder).FirstOrDefaultAsync(g => g.Id == documentGenerationId);

        // A missing generation is only logged, since there is no record on which to set a Failed
        // status.
        if (generation == null)
        {
            logger.LogError($"DocumentGeneration not found: {documentGenerationId}");
            return;
        }
        try
        {
            // Each entry maps a CSV column name to that row's value.
            var readFileResult = await pdfFormService.ReadCsvDataAsync(request.DataFile, false);

            var entriesCsvFile = readFileResult;
            var entries = entriesCsvFile.Entries;


            // The total counts CSV rows, so a row whose document fails later still counts here but
            // never in CompletedCount.
            generation.TotalDocumentsCount = entries.Count;
            generation.Status = DocumentBatchStatus.Initialing;
            await dbContext.SaveChangesAsync();

            byte[] templateBytes = null;
            Template template = null;

            // A stored template takes precedence over an uploaded file; if neither is set, no
            // files are generated and the creation loop below has nothing to do.
            if (request.TemplateId != null)
            {
                template = await templateRepository.SelectByIdAsync(request.TemplateId.Value, false);
                templateBytes = await blobStorage.GetAsync(BlobStorageFolders.Templates, template.StorageId);
            }
            else if (request.TemplateFile != null)
            {
                templateBytes = await blobStorage.GetAsync(BlobStorageFolders.Uploads, request.TemplateFile.Id);
            }

            var files = new List<FileUploadModel>(entries.Count);
            var fileFieldValuesDictionary = new Dictionary<string, List<TemplateFieldValueDto>>();

            // Only stored templates supply recipients keyed by fields; for an uploaded file the
            // list is empty and hasDefinedByFieldsParticipants is false.
            var recipientsDefinedByFields = template?.TemplateRecipientsDefinedByKeys ?? new List<TemplateRecipientModel>() ;

            var hasDefinedByFieldsParticipants = recipientsDefinedByFields.Any();
            // One generated file can create different participant structures, depending on the template field definitions
            var byFieldsFlowActions = hasDefinedByFieldsParticipants ? new List<List<FlowActionCreateModel>>(entries.Count) : null;

            if (request.TemplateId != null && template != null)
            {
                // The same template stream is passed to FillFieldsFileAsync for every row.
                using (var templateStream = new MemoryStream(templateBytes))
                {
                    for (int i = 0; i < entries.Count; i++)
                    {
                        var entry = entries[i];

                        Dictionary<string, string> entryFieldValues = new Dictionary<string, string>();
                        var fileFieldValues = new List<TemplateFieldValueDto>();

                        // Every template field gets a fill value, empty when the row lacks that
                        // column, but only columns present in the row are recorded in
                        // fileFieldValues; fields A and B with a row holding only A give fill
                        // values {A: value, B: ""} and one recorded value for A.
                        var templateFields = template.TemplateFields;
                        foreach (var templateField in templateFields)
                        {
                            var fieldName = templateField.Key;
                            var fieldValue = string.Empty;

                            if (entry.ContainsKey(fieldName))
                            {
                                fieldValue = entry[fieldName];
                                fileFieldValues.Add(new TemplateFieldValueDto() { FieldId = templateField.Id, Value = fieldValue });
                            }

                            entryFieldValues[fieldName] = fieldValue;
                        }

                        if (hasDefinedByFieldsParticipants)
                        {
                            // Gera a lista de participantes baseada nos campos do CSV
                            var participants = await templateValidationService.ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync(
                                $"files[{i}]",
                                template,
                                entry,
                                recipientsDefinedByFields
                            );

                            // The list holds exactly i items at this point, so Insert at i appends
                            // and byFieldsFlowActions[i] lines up with files[i] in the
                            // per-document loop.
                            byFieldsFlowActions.Insert(i, participants);
                        }

                        // Without a NameTemplate, includeIndex is true and the default name gets a
                        // row-number prefix; a "[filename]" column in the row overrides either
                        // name.
                        var file = createGeneratedFileUploadModel(entry, templateService.GetDocumentName(template, entryFieldValues), i, string.IsNullOrEmpty(template.NameTemplate));

                        using (var filledTemplateStream = await templateService.FillFieldsFileAsync(templateStream, entryFieldValues))
                        {
                            await blobStorage.PutAsync(BlobStorageFolders.Uploads, file.Id, filledTemplateStream);
                        }

                        files.Add(file);
                        fileFieldValuesDictionary.Add(file.Id, fileFieldValues);

                        // Progress is saved after every row so it is visible while the generation
                        // runs.
                        generation.InitializedCount = i+1;
                        await dbContext.SaveChangesAsync();
                    }
                }
            }
            else if (request.TemplateFile != null)
            {
                // The form's fields are read once and reused for every row.
                var templateFields = pdfFormService.ReadPdfFormFields(templateBytes);

                if (request.FlowActions != null)
                {
                    // The selected actions are the request's own objects, so marks assigned here
                    // carry into every document later created from request.FlowActions.
                    var allFlowActions = request.FlowActions.FindAll(fa => fa.Type == FlowActionType.Sign && (fa.PrePositionedMarks == null || !fa.PrePositionedMarks.Any()));
                    // If there is only one signature field in the template and no pre-positioned mark is defined in the flowActions, we add this field as prepositioned mark to the flowAction

                    if (allFlowActions.Count == 1 && templateFields.SignatureFields.Count == 1)
                    {
                        allFlowActions[0].PrePositionedMarks = new List<PrePositionedDocumentMarkModel>() { templateFields.SignatureFields.First().Value };
                    }
                    else
                    {
                        // Otherwise each signature field is matched by name to a signer's
                        // identifier and then removed, so a second action with the same identifier
                        // gets no mark from it.
                        foreach (var flowAction in allFlowActions)
                        {
                            if (templateFields.SignatureFields.TryGetValue(flowAction.User.Identifier, out var value))
                            {
                                flowAction.PrePositionedMarks = new List<PrePositionedDocumentMarkModel>() { value };
                                templateFields.SignatureFields.Remove(flowAction.User.Identifier);
                            }
                        }
                    }

                }

                for (int i = 0; i < entries.Count; i++)
                {
                    // The uploaded file's name is the base, with the index prefix always on, so
                    // row 0 without "[filename]" gets the prefix "1 - ".
                    var file = createGeneratedFileUploadModel(entries[i], request.TemplateFile.Name, i);
                    using (var output = await blobStorage.OpenWriteAsync(BlobStorageFolders.Uploads, file.Id))
                    {
                        // The filled form is written straight into the blob's write stream instead
                        // of being buffered first.
                        pdfFormService.FillPdfForm(templateBytes, templateFields.TextFields, entries[i], templateFields.Tooltips, output);
                    }
                    files.Add(file);

                    generation.InitializedCount = i+1;
                    await dbContext.SaveChangesAsync();
                }
            }

            // The per-document branch reads csvFlowData[i] next to files[i], so it relies on one
            // item per row in the same order.
            var csvFlowData = CsvUtilities.GetFlowDataFromCsv(entries, logger);

            generation.Status = DocumentBatchStatus.Creating;
            await dbContext.SaveChangesAsync();

            // When no row carries its own flow data, all documents share the request's flow
            // actions.
            bool hasDocumentSpecificCsvFlow = csvFlowData.Any(d => d.HasData);

            // Each CreateInternalAsync call adds to notificationDict; it is read only after every
            // round has finished.
            var notificationDict = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();
            var docIds = new List<Guid>();


            // we create the documents in batches, to avoid taking up too much memory, creating documents that are too large and to reduce the work we do if it fails halfway through
            for (int i = 0; i < files.Count;)
            {
                // all documents in this sub-batch are created independently, so we handle the exceptions for each one individually, and only save session changes once all is concluded

                int actualBatchEnd = Math.Min(i + documentCreationSize, files.Count);

                // Counts successes in this round only; failures are logged and skipped so the
                // round's progress is still saved.
                int completedCount = 0;

                // in case of no document specific flow, we can create all documents at once
                // this also makes the batches larger, which is desirable, as it reduces overhead
                if (!hasDocumentSpecificCsvFlow && !hasDefinedByFieldsParticipants)
                {
                    try
                    {
                        // Takes the round's slice; with a round size of 50 and 120 files the
                        // rounds cover 0–49, 50–99 and 100–119, each in one call.
                        var batchFiles = files.GetRange(i, actualBatchEnd - i);

                        var createDocumentsResult = await CreateInternalAsync(request, batchFiles,
                                                null,
                                                generation.Subscription, generation.Folder, generation.Agent, null, false, request.Attachments,
                                                notificationDict, null, false, null, template, fileFieldValuesDictionary);

                        // All or nothing: when the call throws, none of the round's files count as
                        // completed.
                        completedCount = actualBatchEnd - i;
                        docIds.AddRange(createDocumentsResult.Results.ConvertAll(r => r.DocumentId));
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "Error creating {2} documents for index {1} in generation {0}", documentGenerationId, i, (actualBatchEnd - i));
                        // The generation stays attached so the CompletedCount update after this
                        // round can still be saved.
                        dbContext.DetachEntities(e => e.Entity != generation); // remove all unsaved documents, so we can try again
                    }
                    // i always moves to the round end, even after a failure, so a failed round is
                    // not retried.
                    i += actualBatchEnd - i;
                }
                else
                {
                    // This loop advances the outer i itself, leaving it at actualBatchEnd when the
                    // round ends.
                    for (; i < actualBatchEnd; i++)
                    {
                        try
                        {
                            // A fresh copy per document, so adding row-specific participants never
                            // grows request.FlowActions.
                            var flowActions = new List<FlowActionCreateModel>(request.FlowActions);



                            if (hasDefinedByFieldsParticipants)
                            {
                                // Add participants defined by template fields
                                flowActions.AddRange(byFieldsFlowActions[i]);
                            }

                            if (hasDocumentSpecificCsvFlow)
                            {
                                // Add participants defined by CSV
                                flowActions.AddRange(csvFlowData[i].FlowActions);
                            }

                            // Row observers and notified emails are appended here whichever flag
                            // led to this branch.
                            var observers = request.Observers.Concat(csvFlowData[i].Observers).ToList();
                            var notifiedEmails = request.NotifiedEmails.Concat(csvFlowData[i].NotifiedEmails).ToList();

                            // The merged lists are carried in place of the request's own flow
                            // actions, observers and notified emails.
                            var currentDocumentCreateRequest = new CreateDocumentDetails(request, flowActions, observers, notifiedEmails);

                            var fileToCreate = new List<FileUploadModel> { files[i] };

                            //se existir array em csv, o flowaction é postado novamente com valores do csv
                            var createDocumentResult = await CreateInternalAsync(
                                currentDocumentCreateRequest,
                                fileToCreate, null,
                                generation.Subscription, generation.Folder, generation.Agent, null, false, request.Attachments,
                                notificationDict, null, false, null, template, fileFieldValuesDictionary);

                            completedCount++;
                            docIds.AddRange(createDocumentResult.Results.ConvertAll(r => r.DocumentId));
                        }
                        catch (Exception e)
                        {
                            // One failed row is logged by index and the rest of the round
                            // continues.
                            logger.LogError(e, "Error creating document for index {1} in generation {0}", documentGenerationId, i);
                            dbContext.DetachEntities(e => e.Entity != generation); // remove all unsaved documents, so we can try again
                        }
                    }
                }

                // Saved once per round, together with the documents created in it.
                generation.CompletedCount += completedCount;
                await dbContext.SaveChangesAsync();
            }

            // Completed is set even when some documents failed; the gap shows as CompletedCount
            // below TotalDocumentsCount.
            generation.Status = DocumentBatchStatus.Completed;
            await dbContext.SaveChangesAsync();

            if (template != null)
            {
                // Runs only when a stored template was used.
                await templateService.UpdateTotalCreatedAsync(template.Id);
            }

            if (request.ExpirationDate != null)
            {
                // Only the ids of documents that were actually created get the expiration job.
                DateTimeOffset expirationDate = getExpirationDate(request.ExpirationDate.Value.DateTime);

                await scheduleExpireDocumentsJobAsync(docIds, expirationDate);
            }

            var hasWebhooks = await webhookService.HasWebhooksAsync(generation.Subscription);

            if (hasWebhooks)
            {
                // The webhook job receives the same list of created document ids.
                await enqueueDocumentsCreatedWebhookJobAsync(docIds, generation.Subscription);
            }

            // only after all documents are created, we can start notifications to participants
            await prepareAndSendNotificationsAsync(documentGenerationId, notificationDict);

        }
        catch (Exception e)
        {
            // This catch also covers steps after Completed was saved, so a failure while
            // scheduling, enqueueing or notifying turns the status into Failed.
            logger.LogError(e, "Error in DocumentGeneration {0}", documentGenerationId);
            dbContext.DetachEntities(e => e.Entity != generation); // remove all unsaved documents, so we can try again

            generation.Status = DocumentBatchStatus.Failed;
            await dbContext.SaveChangesAsync();
        }


    }

    /// <summary>
    /// A non-blank "[filename]" value in the row wins; otherwise the template name is used,
    /// prefixed with the one-based row number when includeIndex is true, so index 2 gets the prefix
    /// "3 - ".
    /// </summary>
    private FileUploadModel createGeneratedFileUploadModel(Dictionary<string, string> dataItem, string templateFileName, int index, bool includeIndex = true)
    {
        string documentName = dataItem.GetValueOrDefault("[filename]");

        if (string.IsNullOrWhiteSpace(documentName))
        {
            if (includeIndex)
            {
                documentName = $"{index + 1} - {templateFileName.RemoveFileExtension()}";
            }
            else
            {
                documentName = templateFileName;
            }
        }

        return createFileUploadModel(documentName);
    }

    /// <summary>
    /// Each file gets a new GUID id, used as its blob key; the content type is fixed to PDF and
    /// Name is always DisplayName plus ".pdf", e.g. "3 - contract" becomes "3 - contract.pdf".
    /// </summary>
    private FileUploadModel createFileUploadModel(string displayName)
    {
        return new FileUploadModel()
        {
            Id = Guid.NewGuid().ToString(),
            ContentType = "application/pdf",
            DisplayName = displayName,
            Name = displayName + ".pdf"
        };
    }

    /// <summary>
    /// Works through the dictionary in parts of NumberNotificationsCreatedPerRound users; with 250
    /// users and a size of 100 the parts start at 0, 100 and 200 with sizes 100, 100 and 50.
    /// </summary>
    private async Task prepareAndSendNotificationsAsync(Guid documentGenerationId, Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> notificationDict)
    {
        int notificationCreationSize = batchesConfig.Value.NumberNotificationsCreatedPerRound;

        for (int i = 0; i < notificationDict.Count; i += Math.Min(notificationCreationSize, notificationDict.Count - i))
        {
            int partSize = Math.Min(notificationCreationSize, notificationDict.Count - i);

            var dictPart = notificationDict.Skip(i).Take(partSize).ToList();
            try
            {
                // Saving comes before enqueueing, so a part whose create or save throws enqueues
                // nothing.
                var notifications = await notificationService.CreateNotificationsAsync(dictPart);

                // after creating each part of the batch, we send all notifications to the notification queue and release the memory

                await dbContext.SaveChangesAsync();

                notifications.ForEach(n => jobScheduler.Enqueue(n));
            }
            catch (Exception e)
            {
                // A failed part is only logged; later parts are still processed.
                logger.LogError(e, $"Error in DocumentGeneration {documentGenerationId} when creating notifications");
            }
            finally
            {
                // Runs whether the part succeeded or not, so tracked notifications never pile up
                // across parts.
                dbContext.DetachEntities(e => e.Entity is Notification);
            }
        }
    }

    /// <summary>
    /// Problems are recorded through business.AddModelError rather than thrown, so every check
    /// below runs and can add its own error.
    /// </summary>
    private async Task validateCreateDocumentAsync(CreateDocumentRequest request, Guid? subscriptionId = null)
    {

        bool containsXmlFiles = false;
        // Files are checked only when no template is given; with a template, containsXmlFiles
        // stays false.
        if (request.TemplateId == null)
        {
            fileValidatorService.ValidateDocumentFiles(nameof(request.Files), request.Files);
            // XML files count only when ForceCadesSignature is false.
            containsXmlFiles = request.Files.Any(f => Constants.MimeTypes.Xml.Contains(f.ContentType)) && !request.ForceCadesSignature;


            if (request.Files.Count < 1)
            {
                business.AddModelError(nameof(request.Files), "At least one file is required.");
            }
        }

        if (request.Attachments != null)
        {
            fileValidatorService.ValidateAttachmentFiles(nameof(request.Attachments), request.Attachments);
        }

        // With a template this always adds an error when XmlNamespaces is set, because
        // containsXmlFiles stays false.
        if (!containsXmlFiles && request.XmlNamespaces != null)
        {
            business.AddModelError(nameof(request.XmlNamespaces), "This parameter is only supported when at least one file has the content type text/xml or application/xml and the ForceCadesSignature is false");
        }

        if (request.IsEnvelope)
        {
            // The scanned-files error is added before the envelope-specific checks, which still
            // run.
            if (request.AreFilesScanned)
            {
                business.AddModelError(nameof(request.AreFilesScanned), "The envelope cannot contain scanned files.");
            }

            validateCreateEnvelopeRequest(request);
        }

        // When Files is null the file-id list passed on is null; only the presence of
        // ParticipantsDataFile is passed, as a flag.
        await validateCreateDocumentDetailsAsync(request, containsXmlFiles, request.AreFilesScanned, request.Files?.ConvertAll(f => f.Id),
            request.IsEnvelope, request.ParticipantsDataFile != null, subscriptionId);
    }
}
