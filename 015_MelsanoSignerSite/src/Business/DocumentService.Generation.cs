/*
 * Validates CSV data files for bulk document generation and queues that generation as a background
 * job. ValidateGenerationFileAsync reads the CSV and checks each entry's flow actions, observers,
 * notified emails, filename and template field values. It collects each entry's errors by draining
 * the shared business.ValidationErrors after every entry. CreateDocumentGenerationAsync checks
 * permissions, resolves the organization and applies template recipients. It then merges
 * request-level flow data with each CSV entry through getFlowDataFromCsvAsync, saves a queued
 * DocumentGeneration and enqueues the jobs. Validators record errors in business state instead of
 * throwing, so EnsureValidModel must run after every check and before anything is persisted.
 */
using Hangfire;
using Melsano.PdfService.Api;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Api.Uploads;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Text;


using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
using UploadModel = Melsano.Signer.Api.UploadModel;
using ErrorModel = Melsano.Signer.Api.ErrorModel;
namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{

    /// <summary>
    /// Records problems as model errors keyed under "files[index]" rather than throwing, so each
    /// caller decides whether to collect them per entry or raise them together; for index 2 a
    /// missing filename lands under "files[2].Filename".
    /// </summary>
    private async System.Threading.Tasks.Task validateGenerationCsvFlowDataItemAsync(int index, List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers, List<string> notifiedEmails, string filename, bool requireFilename,
        SignatureTypes signatureType = SignatureTypes.Undefined, Guid? securityContextId = null, Guid? subscriptionId = null)
    {
        var modelName = $"files[{index}]";
        await flowActionService.ValidateFlowActionsAsync(flowActions, observers, false, null, null, null, 
            true, modelName, false, false, signatureType, securityContextId, subscriptionId);

        // The attribute checks the whole list at once, so one bad address yields a single
        // NotifiedEmails error rather than one per address.
        var emailValidation = new EmailAddressListAttribute().GetValidationResult(notifiedEmails, new ValidationContext(this));

        if (emailValidation != ValidationResult.Success)
        {
            business.AddModelError(modelName + ".NotifiedEmails", "The emails are not valid");
        }
        // The filename check is optional; CreateDocumentGenerationAsync turns it off.
        if (requireFilename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                business.AddModelError(modelName + ".Filename", "The filename is required");
            }
        }
    }

    /// <summary>
    /// An ApiException, such as the one raised for a non-CSV upload, comes back as a model with
    /// GeneralError set instead of propagating; other exception types are not caught here.
    /// </summary>
    public async Task<DocumentGenerationValidationModel> ValidateGenerationFileAsync(UploadModel upload, bool requireFilename, Guid? templateId = null)
    {
        try
        {
            if (upload.ContentType != "text/csv")
            {
                throw exception.Api(ErrorCodes.DataFileMustBeCsv);
            }

            var template = templateId != null ? await templateRepository.SelectByIdAsync(templateId.Value, false, true) : null;

            // Without a template both collections are empty, so the per-entry template checks
            // below are skipped.
            var definedByFieldsRecipients = template?.TemplateRecipientsDefinedByKeys ?? [];
            var fieldsDictionary = template?.FieldsDictionary ?? [];

            var data = await pdfFormService.ReadCsvDataAsync(upload);

            // The flow data is read by the same index as data.Entries, one item per CSV row.
            var csvFlowData = CsvUtilities.GetFlowDataFromCsv(data.Entries, logger);

            var model = new DocumentGenerationValidationModel
            {
                Headers = data.Headers,
                Result = new()
            };
            for (int i = 0; i < data.Entries.Count; i++)
            {
                // EntryNumber is one-based, so the row at index 0 is reported as entry 1.
                var entryInformation = new EntryInformationValidation
                {
                    EntryNumber = i + 1,
                    IsValid = true,
                    Information = CsvUtilities.GetInformationFromHeaders(data.Headers, data.Entries[i])
                };

                var flowActions = csvFlowData[i].FlowActions;
                if (flowActions.Count > 0)
                {
                    // HasFlowData becomes true as soon as any single entry supplies at least one
                    // flow action.
                    model.HasFlowData = true;
                }

                await validateGenerationCsvFlowDataItemAsync(i, flowActions, csvFlowData[i].Observers, csvFlowData[i].NotifiedEmails, csvFlowData[i].Filename, requireFilename);

                if (fieldsDictionary.Any())
                {
                    templateValidationService.ValidateFieldValues($"files[{i}]", fieldsDictionary, data.Entries[i], ignoreNotFound: true);
                }

                if (definedByFieldsRecipients.Any())
                {
                    await templateValidationService.ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync($"files[{i}]", template, data.Entries[i], definedByFieldsRecipients);
                }

                // Every validator above writes into the same shared error dictionary, so whatever
                // it holds now is attributed to this entry; the Clear below keeps these errors
                // from being counted again for the next entry.
                if (business.ValidationErrors.Keys.Count > 0)
                {
                    entryInformation.IsValid = false;
                    entryInformation.Errors = [];
                    foreach (var key in business.ValidationErrors.Keys)
                    {
                        var list = business.ValidationErrors[key];
                        list.ForEach(v => entryInformation.Errors.Add(key.IncrementIndexes() + ": " + v));
                    }
                    // TotalErrors counts individual messages across all entries; an entry with two
                    // bad fields adds 2, and the file is valid only when the sum stays 0.
                    model.TotalErrors += entryInformation.Errors.Count;
                }
                business.ValidationErrors.Clear();

                model.Result.Add(entryInformation);
            }
            model.IsValid = model.TotalErrors == 0;

            return model;
        }
        catch (ApiException ex)
        {
            // Details is kept only when the exception carries a Dictionary<string, string>; any
            // other type becomes null through the as cast.
            return new DocumentGenerationValidationModel
            {
                IsValid = false,
                GeneralError = new ErrorModel
                {
                    Code = ex.ErrorCode,
                    CodeStr = ex.ErrorCode.ToString(),
                    Details = ex.Details as Dictionary<string, string>,
                    Message = ex.ErrorMessage,
                }
            };
        }
    }
    
    /// <summary>
    /// Returns (true, data) only when at least one CSV entry carries flow data, otherwise (false,
    /// null), so callers must check the flag before touching the list. It also replaces null
    /// request lists with empty ones, which later code relies on.
    /// </summary>
    private async Task<(bool, List<CsvFlowDataDto>)> getFlowDataFromCsvAsync(UploadModel dataFile, CreateDocumentDetails request, bool removeMarksUploadId = true, bool requireFilename = false)
    {
        request.Observers ??= [];
        request.NotifiedEmails ??= [];
        request.FlowActions ??= [];

        // This because the physical file is not passed directly from external API and the physical file must be loaded first by the CSV processing
        if (removeMarksUploadId)
        {
            request.FlowActions.ForEach(fa => fa.PrePositionedMarks?.ForEach(m => m.UploadId = null));
        }
        
        var dataEntries = await pdfFormService.ReadCsvAsync(dataFile);
        var csvFlowData = CsvUtilities.GetFlowDataFromCsv(dataEntries, logger);

        if (csvFlowData.Any(d => d.HasData))
        {
            for (int i = 0; i < csvFlowData.Count; i++)
            {
                // Request-level items come first and are applied to every entry; with one request
                // flow action and two in an entry, that entry is validated with three.
                var flowActions = request.FlowActions.Concat(csvFlowData[i].FlowActions).ToList();
                var observers = request.Observers.Concat(csvFlowData[i].Observers).ToList();
                var notifiedEmails = request.NotifiedEmails.Concat(csvFlowData[i].NotifiedEmails).ToList();

                // The first entry left with no flow actions at all aborts the whole request.
                if (flowActions.Count < 1)
                {
                    throw exception.Api(ErrorCodes.CsvEntryMinimumOneFlowActionRequired);
                }

                // Errors found here stay in business state and are raised later by
                // EnsureValidModel in CreateDocumentGenerationAsync.
                await validateGenerationCsvFlowDataItemAsync(i, flowActions, observers, notifiedEmails, csvFlowData[i].Filename, requireFilename, request.SignatureType, request.SecurityContextId, request.OrganizationId);
            }
            return (true, csvFlowData);
        }
        return (false, null);
    }

    public async Task<DocumentGeneration> CreateDocumentGenerationAsync(GenerateDocumentsRequest request, ClaimsPrincipal claims)
    {
        // The permission check runs before any data is read or changed.
        await requireRootPermissionIfUserAsync(claims, Permissions.CreateDocumentBatches);

        // An application tied to a subscription always generates into that subscription,
        // overriding any OrganizationId sent in the request.
        if (business.CurrentAgent is Application app && app.SubscriptionId != null)
        {
            request.OrganizationId = app.SubscriptionId;
        }

        if (request.OrganizationId == null)
        {
            // This branch only runs when OrganizationId is null, so the lookup always receives
            // null and must infer the organization.
            request.OrganizationId = (await subscriptionService.GetOrInferOrganizationAsync(request.OrganizationId)).Id;
        }

        validateExpirationDate(request);

        var hasDefinedByFieldsParticipants = false;

        if (request.TemplateId != null)
        {
            var template = await templateRepository.SelectByIdAsync(request.TemplateId.Value, false, true);

            await authService.RequirePermissionAsync(claims, template, Permissions.ViewTemplate);

            var definedByFieldsRecipients = template?.TemplateRecipientsDefinedByKeys;
            hasDefinedByFieldsParticipants = definedByFieldsRecipients?.Any() == true;

            // Predefined template recipients are added to the request-level flow, so after the CSV
            // merge they apply to every generated document.
            templateService.AddTemplatePredefinedRecipientsToFlow(template, request.FlowActions);

            if (hasDefinedByFieldsParticipants)
            {
                // The CSV is read here only to create participants defined by field values;
                // getFlowDataFromCsvAsync reads the same file again below.
                var data = await pdfFormService.ReadCsvDataAsync(request.DataFile);
                var csvEntries = data.Entries;
                
                for (int i = 0; i < csvEntries.Count; i++)
                {
                    await templateValidationService.ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync($"files[{i}]", template, csvEntries[i], definedByFieldsRecipients);
                }
            }

            templateValidationService.LoadAndValidateFlowPostdefinedRecipients(request.FlowActions, template);
        }

        // Besides merging flow data, this call makes request.FlowActions non-null, which the Count
        // check below depends on.
        var (isCsvWithFlowActions, csvFlowData) = await getFlowDataFromCsvAsync(request.DataFile, request, removeMarksUploadId: true, requireFilename: false);

        // When the CSV carries no flow data, the request's own flow must stand alone; an empty
        // flow is accepted only when the template defines participants through fields.
        if (isCsvWithFlowActions == false)
        {
            if (request.FlowActions.Count < 1)
            {
                if (!hasDefinedByFieldsParticipants)
                {
                    throw exception.Api(ErrorCodes.MinimumOneFlowActionRequired);
                }
            }
            else
            {
                await flowActionService.ValidateFlowActionsAsync(
                    flowActions: request.FlowActions,
                    observers: request.Observers,
                    hasXadesSignature: false,
                    documentType: request.Type,
                    signatureType: request.SignatureType, 
                    securityContextId: request.SecurityContextId, 
                    subscriptionId: request.OrganizationId
                );
            }
        }

        // Throws if any earlier step recorded a model error, before a folder is created or
        // anything is saved.
        business.EnsureValidModel();

        var (subscription, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);

        // Counters start at zero and status is Queued; the caller gets this record back
        // immediately while the job does the generation.
        var generation = new DocumentGeneration
        {
            Id = Guid.NewGuid(),
            AgentId = business.CurrentAgent.Id,
            CompletedCount = 0,
            InitializedCount = 0,
            TotalDocumentsCount = 0,
            Status = DocumentBatchStatus.Queued,
            SubscriptionId = subscription.Id,
            FolderId = folder?.Id,
            DateStartedUtc = DateTime.UtcNow
        };

        await dbContext.DocumentGenerations.AddAsync(generation);

        // Saving before enqueueing lets the job find the generation by its Id when it starts.
        await dbContext.SaveChangesAsync();

        // Hangfire serializes the whole request, data file included, as the job argument.
        jobScheduler.Enqueue<IGenerateDocumentsJob>(j => j.RunAsync(request, generation.Id, JobCancellationToken.Null));

        // Folder access is updated only when a folder was requested by name with no existing
        // FolderId, which is when a new folder was created above.
        if (request.NewFolderName != null && request.FolderId == null)
        {
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder.Id, JobCancellationToken.Null));
        }

        return generation;
    }
}
