/*
 * Creates documents from templates, validates entries of a document group, imports document
 * batches, groups step notifications by user and resolves participants from signed files. On the
 * template path, CreateFromTemplateAsync builds a request and
 * loadAndValidateTemplateDataToCreateDocumentAsync fills the template file and stores it as an
 * upload. CreateInternalAsync then creates the document. Batch import validates and creates each
 * entry on its own and records failures without stopping the batch. It then queues one
 * contact-creation job for the participants of entries that succeeded. Several validation steps
 * share the model error state in business, so they clear it first and then call EnsureValidModel.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using System.Linq.Expressions;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using System.Security.Claims;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Validates one entry of a document group and reports problems through addError, never by
    /// throwing. uploadIds is shared across the group's entries, so an upload id reused by any
    /// earlier entry, or within this one, is reported. Errors from ModelValidationException are
    /// rebased under prefix: with prefix "Documents[1]", key "Title" becomes "Documents[1].Title"
    /// and an empty key becomes "Documents[1]".
    /// </summary>
    private async Task validateNewGroupDocumentAsync(string prefix, CreateDocumentRequest document, HashSet<string> uploadIds, Subscription sub, Action<string, string> addError)
    {
        document.OrganizationId = sub.Id;
        document.Files = document.Files ?? new List<FileUploadModel>();

        if (document.TemplateId.HasValue)
        {
            addError(prefix + ".TemplateId", "Templates are not supported in a document group.");
            return;
        }

        // The query is lazy, so uploadIds.Add runs as the foreach enumerates it. The first
        // occurrence of an id is recorded and every later one is reported. Null entries and null
        // ids are skipped.
        var duplicatedFiles = document.Files.Where(f => f?.Id != null && !uploadIds.Add(f.Id));
        foreach (var f in duplicatedFiles)
        {
            addError(prefix + ".Files", $"The upload id {f.Id} is already used by another entry.");
        }

        // Clearing first means EnsureValidModel judges only the errors raised by this entry's
        // validation, not those left over from earlier entries.
        business.ClearModelErrors();

        try
        {
            await validateTagRequirementAsync(sub, document.Tags, document.Overrides);
            await validateCreateDocumentAsync(document, sub.Id);
            // A ModelValidationException from any of these three calls is turned into prefixed
            // addError calls below.
            business.EnsureValidModel();
        }
        catch (ModelValidationException ex)
        {
            foreach (var kvp in ex.Errors)
            {
                foreach (var message in kvp.Value)
                {
                    addError(string.IsNullOrEmpty(kvp.Key) ? prefix : prefix + "." + kvp.Key, message);
                }
            }
            return;
        }
    }

    /// <summary>
    /// Copies the template's signature type and security context onto the request and resolves
    /// every template field to a value. It adds the predefined and field-defined recipients, then
    /// validates the whole request. It then fills the template file and stores the result as the
    /// request's only upload. The returned map links that upload id to the field values the caller
    /// actually supplied.
    /// </summary>
    private async Task<Dictionary<string, List<TemplateFieldValueDto>>> loadAndValidateTemplateDataToCreateDocumentAsync(string model, Template template, CreateDocumentRequest request,
        Guid? subscriptionId = null)
    {
        request.SignatureType = template.SignatureType;
        request.SecurityContextId = template.SecurityContextId;

        var fileFieldValuesDictionary = new Dictionary<string, List<TemplateFieldValueDto>>();
        var templateFields = template.TemplateFields;

        var entryFieldValues = new Dictionary<string, string>();
        var fileFieldValues = new List<TemplateFieldValueDto>();

        //Complete list of fields with default and null value
        foreach (var field in templateFields)
        {
            var id = field.Id;
            var value = string.Empty;
            // request.TemplateFieldValues must be non-null. Example: fields (id1, key "name") and
            // (id2, key "date") with values {id1:"Ann"} give entryFieldValues {name:"Ann",
            // date:""} and fileFieldValues [id1→"Ann"]. Only supplied values are kept for the
            // file, but every field key gets an entry for filling and naming.
            if (request.TemplateFieldValues.ContainsKey(id))
            {
                value = request.TemplateFieldValues[id];
                fileFieldValues.Add(new TemplateFieldValueDto { FieldId = id, Value = value });
            }
            entryFieldValues[field.Key] = value;
        }

        // Validation uses the raw supplied values keyed by field id, not the defaulted map keyed
        // by field key.
        templateValidationService.ValidateFieldValues(model, template.TemplateFields?.ToSafeDictionary(f => f.Id), request.TemplateFieldValues);
        // Predefined recipients are added before the field-defined ones below, so they come first
        // in request.FlowActions. That list must already exist, and CreateFromTemplateAsync
        // supplies an empty one.
        templateService.AddTemplatePredefinedRecipientsToFlow(template, request.FlowActions);
        var flowActions = await templateValidationService.ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync(model, template, entryFieldValues);
        if (flowActions.Any())
            request.FlowActions.AddRange(flowActions);

        // Runs after all flow actions are in place, so it sees the full participant list. It also
        // runs before anything is written to blob storage.
        await validateCreateDocumentAsync(request, subscriptionId);

        var templateDocumentName = templateService.GetDocumentName(template, entryFieldValues);
        // The first uploaded file's display name is used only when the template has no name
        // template and files were sent. From CreateFromTemplateAsync, Files is unset, so the
        // generated name is always used there.
        var uploadName = string.IsNullOrEmpty(template.NameTemplate) && request.Files?.Any() == true ? request.Files[0].DisplayName : templateDocumentName;

        var fileUpload = createFileUploadModel(uploadName);

        //Fill template (org PDF) with fields and create file to upload
        var templateBytes = await blobStorage.GetAsync(BlobStorageFolders.Templates, template.StorageId);
        // The source stream lives until the method returns, while the filled stream is disposed
        // right after it is stored.
        using var templateStream = new MemoryStream(templateBytes);
        using (var filledTemplateStream = await templateService.FillFieldsFileAsync(templateStream, entryFieldValues))
        {
            await blobStorage.PutAsync(BlobStorageFolders.Uploads, fileUpload.Id, filledTemplateStream);
        }

        // Any files the caller passed are replaced by the single filled file, whose id keys the
        // returned map.
        request.Files = new List<FileUploadModel> { fileUpload };
        fileFieldValuesDictionary.Add(fileUpload.Id, fileFieldValues);

        return fileFieldValuesDictionary;
    }

    /// <summary>
    /// Builds a creation request from a template and the field values keyed by field id. It creates
    /// the document through the shared internal path with the template's folder when one is set,
    /// then updates the template's created counter.
    /// </summary>
    public async Task<CreateDocumentsResponse> CreateFromTemplateAsync(Template template, Dictionary<Guid, string> values, Agent currentAgent)
    {
        var request = new CreateDocumentRequest
        {
            OrganizationId = template.SubscriptionId,
            FlowActions = new List<FlowActionCreateModel>(),
            TemplateFieldValues = values,
            TemplateId = template.Id,
            ConvertToPdfA = template.ConvertToPdfA,
            PdfAProfile = template.PdfAProfile
        };

        // "Values" is the prefix under which field validation errors are reported.
        var fileFieldValuesDictionary = await loadAndValidateTemplateDataToCreateDocumentAsync("Values", template, request, template.SubscriptionId);

        var sub = template.Subscription;
        var folder = template.FolderId.HasValue ? await folderRepository.SelectByIdAsync(template.FolderId.Value) : null;
        var response = await CreateInternalAsync(request, request.Files, request.XmlNamespaces, sub,
                    folder, currentAgent, null, request.AreFilesScanned, request.Attachments, null, null, true, request.ParticipantsDataFile, template, fileFieldValuesDictionary, true);

        // TemplateId was set from template.Id above, so .Value cannot fail. The counter is only
        // updated after creation returned without throwing.
        await templateService.UpdateTotalCreatedAsync(request.TemplateId.Value);

        return response;
    }

    /// <summary>
    /// Requires the import permission, either on the root subscription or on the calling
    /// application's subscription depending on configuration. Each entry is validated and created
    /// in its own try block. Any exception, including a failed cast or validation, is logged and
    /// returned as a failure, and later entries still run.
    /// </summary>
    public async Task<ImportDocumentBatchResponse> ImportDocumentsAsync(ImportDocumentBatchRequest request, ClaimsPrincipal claims)
    {
        var results = new List<DocumentImportResultModel>();
        var errors = new List<DocumentImportFailureResultModel>();
        var application = business.ApplicationAgent();
        var subscriptionId = business.ApplicationSubscriptionId();

        if (appGeneralConfig.EnforceRootPermissionToImportDocuments)
            await authService.RequirePermissionAsync(claims, SubscriptionSpecifier.Root, Permissions.Documents_Import);
        else
            await authService.RequirePermissionAsync(claims, new SubscriptionSpecifier(subscriptionId), Permissions.Documents_Import);

        var subscription = await subscriptionService.GetOrInferOrganizationAsync(subscriptionId);

        List<FlowActionCreateModel> flowActionContacts = new List<FlowActionCreateModel>();
        List<ObserverCreateModel> observerContacts = new List<ObserverCreateModel>();

        foreach (var details in request.DocumentsImportList)
        {
            // Null when the entry has no files. It labels both the success results and the failure
            // record.
            var name = (details.Files).FirstOrDefault()?.Name;
            try
            {
                business.ClearModelErrors();
                // The cast list is written back onto the entry so that validation, creation and
                // contact collection all use the same list instance. An element that is not a
                // FlowActionCreateModel throws here and is recorded as a failure.
                var flowActions = details.FlowActions.Cast<FlowActionCreateModel>().ToList();
                ((CreateDocumentDetails)details).FlowActions = flowActions;
                // An entry is treated as an XML workflow when the signed document's content type
                // is one of the XML types, unless a CAdES signature is forced.
                var isXmlWorkflow = MimeTypes.Xml.Contains(details.SignedDocument.ContentType) && !details.ForceCadesSignature;
                await flowActionService.ValidateFlowActionsAsync(
                    flowActions,
                    details.Observers,
                    isXmlWorkflow,
                    details.Type,
                    null,
                    null,
                    false,
                    null
                );
                business.EnsureValidModel();

                details.OrganizationId = subscription.Id;
                var folder = await folderService.GetOrCreateFolderToAddDocAsync(subscription, details.FolderId, claims, details.NewFolderName, false);
                // Without an explicit creator, the document is created on behalf of the
                // application agent.
                Agent createdBy = details.CreatedBy != null ? await userService.FindOrCreateParticipantAsync(details.CreatedBy) : null;
                var createDocumentsResponse = await CreateInternalAsync(details, details.Files, details.XmlNamespaces, subscription, folder, createdBy ?? application,
                    null, false, details.Attachments, null, null, true, null, null, null, true);

                // These are reached only after CreateInternalAsync returns, so failed entries add
                // no contacts.
                foreach (var flowAction in details.FlowActions)
                    flowActionContacts.Add(flowAction);

                observerContacts.AddRange(details.Observers);

                results.AddRange(createDocumentsResponse.Results.ConvertAll(r => new DocumentImportResultModel(details.SourceDocumentId, name, r)));
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error importing document with source id " + details.SourceDocumentId);
                // The default message is the full exception text. For validation failures, it is
                // replaced by the error dictionary serialized as JSON.
                var errorMessage = e.ToString();
                if (e is ModelValidationException mvEx)
                {
                    errorMessage = "Request validation failed: " + Newtonsoft.Json.JsonConvert.SerializeObject(mvEx.Errors);
                    logger.LogError(errorMessage);
                }
                errors.Add(new DocumentImportFailureResultModel()
                {
                    SourceDocumentId = details.SourceDocumentId,
                    Error = errorMessage,
                    Name = name
                });
                // Drops whatever the failed entry left tracked in the context, so it does not
                // carry into the next entry's work.
                dbContext.DetachAllEntities();
            }
        }

        // Called once per batch, and it queues the job even when no participant ids were
        // collected.
        addFlowParticipantsAsContacts(flowActionContacts, observerContacts);

        return new ImportDocumentBatchResponse()
        {
            Documents = results,
            DocumentsNotImported = errors
        };
    }

    /// <summary>
    /// Gathers the user ids of single-user flow actions, rule users of flow actions and observers.
    /// It removes duplicates, so a user who is both signer and observer is listed once. It then
    /// queues the contact job with the current agent's id.
    /// </summary>
    private void addFlowParticipantsAsContacts(List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers)
    {
        var currentAgent = business.CurrentAgent;

        //Add all flow action users
        var participantsIds = flowActions.Where(f => f.User != null && f.User.Id.HasValue).Select(f => f.User.Id.Value).ToList();
        // Unlike the other two sources, rule users are not filtered on a present Id, so each must
        // carry one or Value throws.
        participantsIds.AddRange(flowActions.Where(f => f.RuleUsers != null).SelectMany(f => f.RuleUsers).Select(sru => sru.Id.Value));
        participantsIds.AddRange(observers.Where(o => o.User != null && o.User.Id.HasValue).Select(o => o.User.Id.Value));

        participantsIds = participantsIds.Distinct().ToList();

        jobScheduler.Enqueue<ICreateContactJob>(j => j.RunAsync(currentAgent.Id, participantsIds, JobCancellationToken.Null));
    }

    /// <summary>
    /// Marks the step pending through flowActionService and takes the notifications it returns.
    /// When asked, and unless notifications are disabled, it adds one Observer notification per
    /// document observer. It then merges them all into the per-user dictionary.
    /// </summary>
    private void setStepPendingAndCreateNotifications(Document doc, int step, Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> notificationDict, bool disableNotifications,
        bool includeObservers = false)
    {
        var notList = flowActionService.SetStepPending(doc, step, disableNotifications);
        if (includeObservers && !disableNotifications)
        {
            doc.Observers.ForEach(o =>
            {
                var notificationUserDto = new NotificationUserDto(o);
                notList.Add(new ParticipantNotificationConfigDto()
                {
                    User = notificationUserDto,
                    Type = ParticipantNotificationType.Observer,
                    ObserverId = o.Id
                });
            });
        }
        updateNotificationDictionary(doc, notList, notificationDict);
    }

    /// <summary>
    /// Groups notifications by recipient. Whether two notifications land in the same collection
    /// depends on how NotificationUserDto compares as a dictionary key. A user's collection is
    /// created on first sight with the configured batch maximum.
    /// </summary>
    private void updateNotificationDictionary(Document doc, List<ParticipantNotificationConfigDto> notifications, Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> notificationDict)
    {
        foreach (var notification in notifications)
        {
            var userNotification = notification.User;
            if (!notificationDict.ContainsKey(userNotification))
            {
                notificationDict.Add(userNotification, new ParticipantNotificationCollectionDto(appGeneralConfig.MaximumItemsInBatchNotifications));
            }

            notificationDict[userNotification].Add(new ParticipantNotificationDto
            {
                Doc = doc,
                FlowActionId = notification.FlowActionId,
                RuleUserId = notification.RuleUserId,
                ObserverId = notification.ObserverId,
                Type = notification.Type,
                RecipientType = notification.RecipientType
            });
        }
    }

    /// <summary>
    /// Maps each file's Key to the participant found in its signatures, one file at a time. A
    /// repeated Key keeps the last file's result, and any file that cannot be resolved throws and
    /// aborts the whole map.
    /// </summary>
    private async Task<Dictionary<string, ParticipantUserModel>> buildSignerParticipantsDictionaryAsync(List<FileUploadModel> files)
    {
        var dictionary = new Dictionary<string, ParticipantUserModel>();

        foreach (var file in files)
        {
            dictionary[file.Key] = await getParticipantFromScannedFileAsync(file);
        }

        return dictionary;
    }

    /// <summary>
    /// Reads the file's signers with signature validation and keeps only valid ones. The first
    /// remaining signer supplies name, identifier and identifier type, falling back to the
    /// configured default type. The email comes from a matching grant user when one is found, else
    /// from the signer's certificate. It throws if there is no valid signer or no email.
    /// </summary>
    private async Task<ParticipantUserModel> getParticipantFromScannedFileAsync(FileUploadModel file)
    {
        var signers = await signatureService.GetSignersAsync(BlobStorageFolders.Uploads, file.Id, file.ContentType, validateSignatures: true);
        signers = signers.Where(s => s.ValidationResults.IsValid).ToList();
        if (signers == null || signers.Count < 1)
        {
            throw exception.Api(ErrorCodes.CouldNotIdentifyParticipantFromFile, new { file.Key });
        }

        var participant = new ParticipantUserModel
        {
            Name = signers[0].SubjectName,
            Identifier = signers[0].Identifier,
            IdentifierType = signers[0].IdentifierType ?? identifierScopeConfig.GetDefaultIdentifierType(),
        };

        participant.Email = await userService.TryGetGrantUserEmailByIdentifierAsync(participant.IdentifierType!.Value, participant.Identifier) ?? signers[0].EmailAddress;

        if (string.IsNullOrEmpty(participant.Email))
        {
            throw exception.Api(ErrorCodes.IdentifierExistsButEmailIsUnknown, new { identifier = participant.Identifier, key = file.Key });
        }

        return participant;
    }

    /// <summary>
    /// Rectifies each user referenced by the flow actions and observers against the loaded users
    /// and returns the models of those that changed. A null result means nothing to record. Null
    /// flowActions or observers are treated as empty.
    /// </summary>
    private async Task<List<RectifiedParticipantModel>?> rectifyParticipantsByUserAsync(List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers, Dictionary<Guid, User> usersDict)
    {
        var rectifiedParticipants = new List<RectifiedParticipantModel>();

        // For flow actions
        foreach (var fa in flowActions ?? Enumerable.Empty<FlowActionCreateModel>())
        {
            // Circular steps carry their participants in RuleUsers rather than User, so the
            // single-user handling below is skipped for them.
            if (fa.Type == FlowActionType.CircularAnd || fa.Type == FlowActionType.CircularOr)
            {
                foreach (var ru in fa.RuleUsers)
                {
                    // usersDict must hold every referenced user id, or the lookup throws
                    // KeyNotFoundException. Rectifying does not save; the caller saves.
                    var rectifiedParticipantModel = await userService.RectifyParticipantAsync(usersDict[ru.Id.Value], ru);
                    if (rectifiedParticipantModel != null)
                    {
                        rectifiedParticipants.Add(rectifiedParticipantModel);
                    }
                }
                continue;
            }

            var rectifiedParticipantModelInsideFlow = await userService.RectifyParticipantAsync(usersDict[fa.User.Id.Value], fa.User);
            if (rectifiedParticipantModelInsideFlow != null)
            {
                rectifiedParticipants.Add(rectifiedParticipantModelInsideFlow);
            }
        }

        // For observers
        foreach (var o in observers ?? Enumerable.Empty<ObserverCreateModel>())
        {
            var rectifiedParticipantModel = await userService.RectifyParticipantAsync(usersDict[o.User.Id.Value], o.User);
            if (rectifiedParticipantModel != null)
            {
                rectifiedParticipants.Add(rectifiedParticipantModel);
            }
        }

        return rectifiedParticipants;
    }

}
