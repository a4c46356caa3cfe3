/*
 * Validates document-creation requests and turns uploaded files into stored documents. Most
 * validation checks add model errors through business.AddModelError, and business.EnsureValidModel
 * raises them together. The other checks throw API errors at once, covering flow actions,
 * timestamps, tags, folders and missing uploads. The request-level override flags are accepted
 * only from integration agents. buildFilesDictionaryAsync copies each upload into document storage
 * through GenerateBlobInfoAndKeyInternalAsync, which may rewrite PDFs through normalization,
 * script removal, field filling and a validation stamp. CreateAsync chains these steps: resolve
 * the organization, check permission, get the folder, validate tags and folder, run template or
 * plain validation, then create the document.
 */
using System.Security.Claims;
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Classes.Pdfs;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Newtonsoft.Json;
using AgentTypes = Melsano.Spa.Api.AgentTypes;
using DocumentTypes = Melsano.Signer.Api.DocumentTypes;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Collects notary and expiration errors and raises them in one EnsureValidModel call at the
    /// end. A missing flow-action list instead throws immediately.
    /// </summary>
    private async Task validateCreateDocumentDetailsAsync(CreateDocumentDetails details, bool hasXadesSignature = false, bool areFilesScanned = false, List<string> uploadIds = null, bool isEnvelope = false, bool hasParticipantsDataFile = false, Guid? subscriptionId = null)
    {
        // Replaces null lists on the caller's request object itself, so the caller also sees empty
        // lists afterwards and the counts below cannot fail on null.
        if (details.Observers == null)
        {
            details.Observers = new List<ObserverCreateModel>();
        }
        if (details.FlowActions == null)
        {
            details.FlowActions = new List<FlowActionCreateModel>();
        }
        validateExpirationDate(details);
        // Flow and notary checks are skipped only when the files are scanned and there are no flow
        // actions and no observers. For example, scanned files with one observer still run them.
        // The expiration check above runs in every case.
        if (!areFilesScanned || details.FlowActions.Count > 0 || details.Observers.Count > 0)
        {
            if (details.NotaryType != null)
            {
                if (!notarizeConfig.Enabled)
                {
                    business.AddModelError(nameof(details.NotaryType), "Notarization is not enabled.");
                }
                
                // The notary type must match a configured notary even when notarization is
                // disabled, so both errors can be recorded for the same field.
                if (!notarizeConfig.Notaries.Any(n => n.Type == details.NotaryType))
                {
                    business.AddModelError(nameof(details.NotaryType), "Invalid notary type.");
                }
            }
            
            // An empty flow-action list is accepted only when a participants data file was
            // supplied.
            if (details.FlowActions.Count < 1 && !hasParticipantsDataFile)
            {
                throw exception.Api(ErrorCodes.DocumentMustHaveFlowActions);
            }
            // A null uploadIds becomes an empty set, and duplicate ids collapse into one entry.
            await flowActionService.ValidateFlowActionsAsync(details.FlowActions, details.Observers, hasXadesSignature, details.Type, hashes: new HashSet<string>(uploadIds ?? new List<string>()), isEnvelope: isEnvelope, signatureType: details.SignatureType, securityContextId: details.SecurityContextId, subscriptionId: subscriptionId);
        }
        
        business.EnsureValidModel();
    }

    private void validateTimestampSettings(CreateDocumentDetails details, List<FileUploadModel> files, Subscription subscription)
    {
        // Check if timestamp is enabled in configuration
        if (details.TimestampEnabled.HasValue && !subscriptionService.IsTimestamperInstanceEnabled())
        {
            throw exception.Api(ErrorCodes.TimestampConfigurationRequired);
        }

        // XML files count only when CAdES is not forced. The comparison with true treats a null
        // file list as having no XML.
        var hasXmlFiles = !details.ForceCadesSignature && files?.Any(f => Constants.MimeTypes.Xml.Contains(f.ContentType)) == true;

        var hasXadesActions = hasXmlFiles && details.FlowActions?.Any(fa => fa.XadesOptions != null) == true;

        // The subscription-level timestamper check runs only for XML uploads with at least one
        // flow action carrying XAdES options.
        if (hasXadesActions && !subscriptionService.CheckTimestamperEnabled(subscription, details.TimestampEnabled))
        {
            throw exception.Api(ErrorCodes.TimestampConfigurationRequired);
        }
    }

    #region Dates validations and normalizations
    /// <summary>
    /// The date part is kept and the time is replaced, then the result is converted to the default
    /// time zone. For example, with a configured time of 18:00:00, a date becomes that day at
    /// 18:00. Without a configured time it becomes the end of that day.
    /// </summary>
    private DateTimeOffset getExpirationDate(DateTime expirationDate)
    {
        if (appGeneralConfig.DocumentExpirationTime.HasValue)
        {
            var time = appGeneralConfig.DocumentExpirationTime.Value;
            expirationDate = expirationDate.SetTime(time.Hours, time.Minutes, time.Seconds);
        }
        else
        {
            expirationDate = expirationDate.ToEndOfDay();
        }

        return signerDateFormatter.ToDefaultTimeZone(expirationDate);
    }

    private void validateExpirationDate(BaseDocumentExpirationDateRequest request, bool ensureValidModel = false)
    {
        // By now, expiration dates cannot be retroactive.
        if (request.ExpirationDate.HasValue)
        {
            // Because the date is first moved to its configured time or to the end of the day,
            // today's date passes unless that time has already gone by.
            if (getExpirationDate(request.ExpirationDate.Value) < DateTimeOffset.Now)
            {
                business.AddModelError(nameof(request.ExpirationDate), "Expiration date cannot be before today.");
            }
        }

        // Callers that validate more fields leave this false and raise all errors together later.
        if (ensureValidModel)
        {
            business.EnsureValidModel();
        }
    }
    #endregion
    
    /// <summary>
    /// Build a dictionary between the uploaded file's ID and the file BlobInfos.
    /// </summary>
    private async Task<Dictionary<string, (BlobInfo, string)>> buildFilesDictionaryAsync(List<FileUploadModel> files, List<FlowActionCreateModel> flowActions = null, DocumentTypes? documentType = null, DocumentAdditionalInfoData addtionalInfo = null, CsvFileFlowDataDto fileFlowData = null, List<DocumentTagData> tags = null, NotaryTypes? notaryType = null, Guid? subscriptionId = null, bool isEnvelope = false)
    {
        var filesDictionary = new Dictionary<string, (BlobInfo, string)>();
        List<SignerDto> signers = new();
        List<SignRuleDto> rules = new();
        List<FileUploadModel> notFoundIds = new();

        // Signers and rules are computed once from the shared flow actions. When per-file flow
        // data exists, each file instead gets its own, looked up by file name.
        if (flowActions != null && fileFlowData == null)
        {
            (signers, rules) = mc.ToSignersDto(flowActions);
        }

        try
        {
            // The stamp configuration is read once and reused for every file.
            var validationStamp = await documentMarkService.GetValidationStampConfigAsync(subscriptionId);
            
            foreach (var file in files)
            {
                // Missing uploads do not stop the loop. They are gathered and reported after the
                // existing files have been copied.
                var exists = await blobStorage.ExistsAsync(BlobStorageFolders.Uploads, file.Id);
                if (exists)
                {
                    var currentFlowActions = signers;
                    var currentRules = rules;
                    if (fileFlowData != null)
                    {
                        (currentFlowActions, currentRules) =
                            mc.ToSignersDto(fileFlowData.FileDictionary[file.Name].FlowActions);
                    }
                    filesDictionary[file.Id] = await GenerateBlobInfoAndKeyInternalAsync(file, currentFlowActions,
                        currentRules, documentType, addtionalInfo, tags, notaryType, validationStamp, isEnvelope);
                }
                else
                {
                    notFoundIds.Add(file);
                }
            }
        }
        catch
        {
            // On any failure, the document blobs created so far are handed to a background delete
            // job, and the original exception is rethrown.
            var filesToDelete = filesDictionary.Values.Select(v => v.Item1.Name);
            jobScheduler.Enqueue<IDeleteBlobJob>(j =>
                j.RunAsync(BlobStorageFolders.Documents, filesToDelete, JobCancellationToken.Null));
            throw;
        }

        if (notFoundIds.Count > 0)
        {
            // The error lists every missing file as name:id, joined by commas.
            var notFoundFiles = string.Join(',', notFoundIds.Select(s => s.Name + ":" + s.Id));
            throw exception.Api(ErrorCodes.DocumentFlowAlreadyUsedFile, new { fileId = notFoundFiles });
        }

        return filesDictionary;
    }


    /// <summary>
    /// Copies the uploaded file into the documents storage, processing it when it is a PDF, and returns its BlobInfo and key.
    /// </summary>
    public async Task<(BlobInfo BlobInfo, string Key)> GenerateBlobInfoAndKeyInternalAsync(FileUploadModel file,
        List<SignerDto> signers, List<SignRuleDto> rules, DocumentTypes? documentType = null,
        DocumentAdditionalInfoData additionalInfo = null, List<DocumentTagData> tags = null,
        NotaryTypes? notaryType = null, ValidationStampDto validationStamp = null, bool isEnvelope = false)
    {
        // A supplied key has its punctuation removed; otherwise a new code is generated. The copy
        // gets a fresh GUID name, so the upload blob is left in place.
        var key = !string.IsNullOrEmpty(file.Key) ? file.Key.RemovePunctuation() : CodeGenerator.Generate();
        var newFileId = Guid.NewGuid().ToString();
        bool isPdf = file.ContentType == "application/pdf";
        bool hasAdditionalInfo = additionalInfo != null;

        //It's a XML, NFE or NFS-E and we should not apply stamps and normalize
        if (!isPdf)
        {
            await blobStorage.CopyAsync(BlobStorageFolders.Uploads, file.Id, BlobStorageFolders.Documents, newFileId);
            var resultBlobInfo = await blobStorage.GetBlobInfoAsync(BlobStorageFolders.Documents, newFileId);
            // A zero-length copy is rejected with the file name, as is the PDF result further
            // down.
            if (resultBlobInfo.Length == 0)
            {
                throw exception.Api(ErrorCodes.DocumentMarksEmptyFile, new { fileName = file.Name });
            }

            return (resultBlobInfo, key);
        }

        using var uploadStream = await blobStorage.GetStreamAsync(BlobStorageFolders.Uploads, file.Id);
        // The upload is read into memory, and each enabled step transforms that same stream in
        // turn: normalization, script removal, field filling, then stamping.
        using var fileStream = uploadStream.CopyFromZeroInMemory();

        if (appGeneralConfig.NormalizePdfs)
        {
            fileStream.Transform(s => documentMarkService.NormalizePdf(s, file.Name));
        }

        if (appGeneralConfig.RemoveJsFromPdfs)
        {
            fileStream.Transform(PdfStructureUtils.RemoveJs);
        }

        if (hasAdditionalInfo)
        {
            fileStream.Transform(s => documentMarkService.FillFieldsAndMetadata(s, documentType, additionalInfo));
        }

        // The stamp is applied when the configured stamp is enabled or a notary type is given, but
        // never for envelopes or files whose fields were filled. For example, a notarized
        // non-envelope file without additional info is stamped even if the stamp config is off.
        var applyStamp = (validationStampConfig.Value.Enabled || notaryType != null) && !isEnvelope && !hasAdditionalInfo;
        if (applyStamp)
        {
            await fileStream.TransformAsync(async s =>
                await  addValidationStampAsync(s.ToMemoryStream(), file, key, signers, rules, tags, notaryType, validationStamp));
        }
        
        // The final stream is stored under the new id, and a digest is computed during the upload.
        var fileBlobInfo = await blobStorage.PutAndComputeDigestAsync(BlobStorageFolders.Documents, newFileId, fileStream);

        if (fileBlobInfo.Length == 0)
        {
            throw exception.Api(ErrorCodes.DocumentMarksEmptyFile, new { fileName = file.Name });
        }

        return (fileBlobInfo, key);
    }
    
    private async Task requireRootPermissionIfUserAsync(ClaimsPrincipal claims, Permissions permission)
    {
        // Only User agents need the permission at root level. Other agent types skip this check
        // here.
        if (business.CurrentAgent is User)
        {
            await authService.RequirePermissionAsync(claims, SubscriptionSpecifier.Root, permission);
        }
    }

    #region Tags requirement and labels validation
    private async Task<OrganizationTagsSettingsJson> getOrganizationTagsSettingsAsync(Guid subscriptionId) {
        var tagsSettingsJsonStorageId = await settingService.GetValueAsync(Constants.Settings.OrganizationTagsSettingsJsonStorageId, subscriptionId: subscriptionId);

        // Returns null when no settings id is stored, and callers treat null as having no tag
        // rules.
        if(string.IsNullOrEmpty(tagsSettingsJsonStorageId))
            return null;

        var settings = await jsonService.GetOrganizationTagsSettingsAsync(tagsSettingsJsonStorageId);
        return settings;
    }

    private async Task validateTagRequirementAsync(Subscription sub, List<DocumentTagData> tags, DocumentValidationOverrides overrides)
    {
        var hasValidationOverrides = overrides != null && (overrides.DisableTagRequirement || overrides.DisableRegisteredTagLabelsRequirement);

        // The assertion passes when no override is set. Otherwise only integration agents may
        // disable tag checks, and every other agent gets Forbidden.
        exception.Assert(!hasValidationOverrides || business.CurrentAgent?.Type == AgentTypes.Integration,
            ErrorCodes.Forbidden);

        var settings = await getOrganizationTagsSettingsAsync(sub.Id);

        if (settings == null)
            return;

        if (settings.RequireTagOnDocumentCreation && overrides?.DisableTagRequirement != true)
        {
            // At least one tag must have both a non-blank label and a non-blank value.
            var hasValidTag = tags != null && tags.Any(t =>
                !string.IsNullOrWhiteSpace(t.Label) && !string.IsNullOrWhiteSpace(t.Value));

            if (!hasValidTag)
            {
                throw exception.Api(ErrorCodes.DocumentTagsCannotBeEmpty);
            }
        }

        if (overrides?.DisableRegisteredTagLabelsRequirement != true)
        {
            // Label registration is checked unless that override is explicitly true. It runs even
            // when tags are not required.
            validateTagLabelsAreRegistered(settings, tags?.Select(t => t.Label));
        }
    }

    private void validateFolderRequirement(Subscription sub, Folder folder, DocumentValidationOverrides overrides) {
        var hasValidationOverrides = overrides != null && overrides.DisableRequireFolderOnDocumentCreation;

        // Only the folder override counts here, and like the tag overrides it is reserved for
        // integration agents.
        exception.Assert(!hasValidationOverrides || business.CurrentAgent?.Type == AgentTypes.Integration,
            ErrorCodes.Forbidden);

        if(hasValidationOverrides)
            return;

        // A missing folder fails only if the subscription requires folders on creation.
        if(folder == null && subscriptionService.CheckRequireFolderOnDocumentCreation(sub))
            throw exception.Api(ErrorCodes.DocumentFolderCannotBeEmpty);
    }

    private string buildOverridesEventDetails(DocumentValidationOverrides overrides) {
        if (overrides != null) {
            return JsonConvert.SerializeObject(overrides);
        }
        return null;
    }

    /// <summary>
    /// Only new tags and edited tags whose label changed are checked. For example, renaming the
    /// value of a tag with an old unregistered label passes.
    /// </summary>
    private async Task validateTagLabelsForUpdateAsync(Document document, UpdateDocumentInformationsRequest request) {
        var addedTags = request.AddedTags ?? new List<DocumentTagData>();
        var editedTags = request.EditedTags ?? new List<DocumentTagModel>();

        // Returns before loading settings when nothing was added or edited.
        if (addedTags.Count == 0 && editedTags.Count == 0)
        {
            return;
        }

        var settings = await getOrganizationTagsSettingsAsync(document.SubscriptionId);

        if (settings == null)
        {
            return;
        }

        var existingLabelsById = (document.DocumentTags ?? new List<DocumentTag>())
            .ToDictionary(t => t.Id, t => t.Label);

        // An edited tag whose id is not among the document's tags is treated as changed and is
        // validated.
        var labelsToValidate = addedTags
            .Select(t => t.Label)
            .Concat(editedTags
                .Where(t => !existingLabelsById.TryGetValue(t.Id, out var existingLabel) || existingLabel != t.Label)
                .Select(t => t.Label));

        validateTagLabelsAreRegistered(settings, labelsToValidate);
    }

    private void validateTagLabelsAreRegistered(OrganizationTagsSettingsJson settings, IEnumerable<string> labels) {
        // This is a no-op unless the settings exist and RequireRegisteredTagLabels is true.
        if(settings?.RequireRegisteredTagLabels != true)
            return;

        var registeredLabels = (settings.TagLabels ?? new List<string>())
            .Select(l => l?.Trim())
            .ToList();

        // Labels are trimmed and compared case-insensitively, blank labels are ignored, and only
        // the first unregistered label is reported. For example, a registered " Contract " accepts
        // "contract".
        var invalidLabel = (labels ?? Array.Empty<string>())
            .Select(label => label?.Trim())
            .FirstOrDefault(label => !string.IsNullOrWhiteSpace(label) &&
                                     !registeredLabels.Contains(label, StringComparer.OrdinalIgnoreCase));

        if (invalidLabel != null)
        {
            throw exception.Api(ErrorCodes.DocumentTagLabelNotRegistered, new { label = invalidLabel });
        }
    }
    #endregion

    public async Task<CreateDocumentsResponse> CreateAsync(CreateDocumentRequest request,
        ClaimsPrincipal claims)
    {
        var agent = business.CurrentAgent;
        // An application bound to a subscription always creates in that subscription, whatever
        // organization the request names.
        if (agent is Application application)
        {
            if (application.SubscriptionId.HasValue)
            {
                request.OrganizationId = application.SubscriptionId;
            }
        }
        // Ensures the agent has the rights to create a document
        await requireRootPermissionIfUserAsync(claims, Permissions.CreateDocument);
        (Subscription sub, Folder folder) =
            await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);

        // Tag and folder checks run after folder resolution because they need the resolved
        // subscription.
        await validateTagRequirementAsync(sub, request.Tags, request.Overrides);
        validateFolderRequirement(sub, folder, request.Overrides);

        Entities.Template template = null;
        Dictionary<string, List<TemplateFieldValueDto>> fileFieldValuesDictionary = null;
        
        // With a template, the caller needs permission to use it, predefined recipients are merged
        // into the flow actions, and field values are validated per file. Without one, the plain
        // request validation runs instead.
        if (request.TemplateId != null)
        {
            template = await templateRepository.SelectByIdAsync((Guid)request.TemplateId, false, true);
            
            await authService.RequirePermissionAsync(claims, template, Permissions.UseTemplate);

            // Validate and load flow postdefined recipients
            templateValidationService.LoadAndValidateFlowPostdefinedRecipients(request.FlowActions, template);
            
            fileFieldValuesDictionary = await loadAndValidateTemplateDataToCreateDocumentAsync(nameof(request.TemplateFieldValues), template, request, sub.Id);
        }
        else
        {
            await validateCreateDocumentAsync(request, sub.Id);
        }

        // The envelope name is passed only for envelope requests.
        var envelopeName = request.IsEnvelope ? request.EnvelopeName : null;
        
        var response = await CreateInternalAsync(request, request.Files, request.XmlNamespaces,
            sub, folder, agent, null, request.AreFilesScanned, request.Attachments,
            null, envelopeName, true, request.ParticipantsDataFile, template, fileFieldValuesDictionary);

        // The template's usage counter is updated only after creation succeeded.
        if (template != null)
        {
            await templateService.UpdateTotalCreatedAsync((Guid)request.TemplateId);
        }
        // Flow participants and observers are recorded as contacts once the document exists.
        addFlowParticipantsAsContacts(request.FlowActions, request.Observers);

        return response;
    }
}
