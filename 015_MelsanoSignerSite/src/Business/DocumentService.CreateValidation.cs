/*
 * Validates document-creation and tag-update requests and turns uploaded files into stored
 * document blobs. The validation helpers add model errors, which `EnsureValidModel` raises later,
 * or throw API errors at once. They cover expiration date, notary type, flow actions,
 * timestamping, folder and tag rules. `buildFilesDictionaryAsync` checks that each upload exists
 * and passes it to `GenerateBlobInfoAndKeyInternalAsync`. That method copies non-PDFs unchanged
 * into the Documents folder. It runs PDFs through an ordered chain of transforms and inspects them
 * before storing them with a digest. If a failure happens partway, blobs already written for the
 * request are queued for deletion by a background job.
 */
using Hangfire;
using Melsano.Commons;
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
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.WorkingFiles;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Null observer and flow-action lists are replaced with empty ones because the checks
        /// below read their `Count`. Most problems build up as model errors and are raised together
        /// at the end. A missing flow-action list is the exception: it throws at once.
        /// </summary>
        async Task validateCreateDocumentDetailsAsync(CreateDocumentDetails details, bool hasXadesSignature = false, bool areFilesScanned = false, List<string> uploadIds = default, bool isEnvelope = false, bool hasParticipantsDataFile = false, Guid? subscriptionId = null)
        {
            if (details.Observers == null)
                details.Observers = new List<ObserverCreateModel>();

            if (details.FlowActions == null)
                details.FlowActions = new List<FlowActionCreateModel>();

            validateExpirationDate(details);

            // Notary and flow-action validation is skipped only for scanned files that have
            // neither flow actions nor observers. For example, a scanned upload with no
            // participants gets only the expiration check.
            if (!areFilesScanned || details.FlowActions.Count > 0 || details.Observers.Count > 0)
            {
                if (details.NotaryType is not null)
                {
                    if (!notarizeConfig.Enabled)
                        business.AddModelError("NotaryType", "Notarization is not enabled.");

                    if (!notarizeConfig.Notaries.Any(n => n.Type == details.NotaryType))
                        business.AddModelError("NotaryType", "Invalid notary type.");
                }

                // A participants data file supplies the flow actions, so an empty list is allowed
                // in that case.
                if (details.FlowActions.Count < 1 && !hasParticipantsDataFile)
                    throw exception.Api(ErrorCodes.Sign_FlowActionsRequired);

                // A null `uploadIds` becomes an empty set, so the flow-action validator always
                // receives a set.
                await flowActionService.ValidateFlowActionsAsync(details.FlowActions, details.Observers, hasXadesSignature, details.Type, null, new HashSet<string>(uploadIds ?? new List<string>()), false, null, isEnvelope, false, details.SignatureType, details.SecurityContextId, subscriptionId, false);
            }

            // This also raises any expiration-date error added by `validateExpirationDate`, since
            // that was called without `ensureValidModel`.
            business.EnsureValidModel();
        }
        void validateTimestampSettings(CreateDocumentDetails details, List<FileUploadModel> files, Subscription subscription)
        {
            // Any explicit `TimestampEnabled` value, true or false, requires the instance to have
            // a timestamper.
            if (details.TimestampEnabled != null && !subscriptionService.IsTimestamperInstanceEnabled())
                throw exception.Api(ErrorCodes.Timestamp_TimestamperUnavailableForInstance);

            // A timestamper is needed only when CAdES is not forced and at least one uploaded file
            // has an XML content type.
            var needTimestamper = !details.ForceCadesSignature && (files?.Any(f => Constants.MimeTypes.Xml.Contains(f.ContentType)) ?? false);
            // Comparing with `== true` makes a null `FlowActions` count as no XAdES signatures.
            var hasTimestampedSignatures = needTimestamper && details.FlowActions?.Any(fa => fa.XadesOptions != null) == true;

            if (hasTimestampedSignatures && !subscriptionService.CheckTimestamperEnabled(subscription, details.TimestampEnabled))
                throw exception.Api(ErrorCodes.Timestamp_TimestamperUnavailableForInstance);
        }
        /// <summary>
        /// Sets the date to the configured time of day, or to end of day when none is configured,
        /// then converts it to the default time zone. Only the hours, minutes and seconds of the
        /// configured `TimeSpan` are used. For example, a setting of 18:30 puts the expiry at
        /// 18:30:00 on the chosen day.
        /// </summary>
        DateTimeOffset getExpirationDate(DateTime expirationDate)
        {
            if (appGeneralConfig.DocumentExpirationTime is not null)
            {
                TimeSpan documentExpirationTime = (TimeSpan)appGeneralConfig.DocumentExpirationTime;
                expirationDate = expirationDate.SetTime(documentExpirationTime.Hours, documentExpirationTime.Minutes, documentExpirationTime.Seconds);
            }
            else
            {
                expirationDate = expirationDate.ToEndOfDay();
            }
            return signerDateFormatter.ToDefaultTimeZone(expirationDate);
        }
        void validateExpirationDate(BaseDocumentExpirationDateRequest request, bool ensureValidModel = false)
        {
            if (request.ExpirationDate != null)
            {
                // Only the `DateTime` part is passed on, so the request's offset is dropped. A
                // date of today passes until the computed cut-off time has gone by.
                if (getExpirationDate(request.ExpirationDate.Value.DateTime) < DateTimeOffset.Now)
                {
                    business.AddModelError(nameof(request.ExpirationDate), "Expiration date cannot be before today.");
                }
            }
            // Callers that leave this false can collect further errors before raising them all
            // together.
            if (ensureValidModel)
                business.EnsureValidModel();
        }
        /// <summary>
        /// Returns entries keyed by upload id. Signers and rules are built once from `flowActions`,
        /// unless `fileFlowData` is given. In that case each file's flow actions are looked up by
        /// file name.
        /// </summary>
        async Task<Dictionary<string, (BlobInfo blobInfo, string key, bool? isSigned)>> buildFilesDictionaryAsync(List<FileUploadModel> files, List<FlowActionCreateModel>? flowActions = null, DocumentTypes? documentType = null, DocumentAdditionalInfoData? addtionalInfo = null, CsvFileFlowDataDto? fileFlowData = null,
                                                                                                                    List<DocumentTagData>? tags = null, NotaryTypes? notaryType = null, Guid? subscriptionId = null, bool isEnvelope = false)
        {
            var filesDictionary = new Dictionary<string, (BlobInfo blobInfo, string key, bool? isSigned)>();
            var signers = new List<SignerDto>();
            var rules = new List<SignRuleDto>();
            var notFoundIds = new List<FileUploadModel>();
            if (flowActions != null && fileFlowData == null)
            {
                (signers, rules) = mc.ToSignersDto(flowActions);
            }
            try
            {
                // The validation stamp configuration is fetched once and shared by every file.
                var validationStamp = await documentMarkService.GetValidationStampConfigAsync(subscriptionId);
                foreach (var file in files)
                {
                    if (await blobStorage.ExistsAsync(BlobStorageFolders.Uploads, file.Id))
                    {
                        var signersToUse = signers;
                        var rulesToUse = rules;
                        if (fileFlowData != null)
                        {
                            (signersToUse, rulesToUse) = mc.ToSignersDto(fileFlowData.FileDictionary[file.Name].FlowActions);
                        }
                        var anchors = anchoredMarkService.GetAnchors(fileFlowData != null ? fileFlowData.FileDictionary[file.Name].FlowActions : flowActions);
                        filesDictionary[file.Id] = await GenerateBlobInfoAndKeyInternalAsync(file, signersToUse, rulesToUse, documentType, addtionalInfo, tags, notaryType, validationStamp, isEnvelope, subscriptionId, anchors);
                    }
                    else
                    {
                        // Missing uploads do not stop the loop. They are collected and reported
                        // together after the loop.
                        notFoundIds.Add(file);
                    }
                }
            }
            catch
            {
                // The blobs already written to Documents are queued for a Hangfire delete job.
                // `throw;` then rethrows the original exception with its stack.
                var filesToDelete = filesDictionary.Values.Select(v => v.blobInfo.Name);
                jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.Documents, filesToDelete, JobCancellationToken.Null));
                throw;
            }
            if (notFoundIds.Count > 0)
            {
                // For example, missing files a.pdf with id 1 and b.pdf with id 2 produce
                // "a.pdf:1,b.pdf:2".
                string par = string.Join(',', notFoundIds.Select(s => s.Name + ":" + s.Id));
                throw exception.Api(ErrorCodes.Upload_DocumentsNotFound,
                        new { Files = par });
            }
            return filesDictionary;
        }
        public async Task<(BlobInfo blobInfo, string key, bool? isSigned)> GenerateBlobInfoAndKeyInternalAsync(FileUploadModel file, List<SignerDto> signers, List<SignRuleDto> rules,
                                                                                                                DocumentTypes? documentType = null, DocumentAdditionalInfoData? additionalInfo = null, List<DocumentTagData>? tags = null, NotaryTypes? notaryType = null,
                                                                                                                ValidationStampDto? validationStamp = null, bool isEnvelope = false, Guid? subscriptionId = null, IReadOnlyCollection<PdfTextAnchor>? anchors = null)
        {
            // A supplied key is used with its punctuation removed; otherwise a new code is
            // generated.
            var key = !string.IsNullOrEmpty(file.Key) ? file.Key.RemovePunctuation() : CodeGenerator.Generate();
            // A fresh GUID names the stored blob, so the upload id is never reused in the
            // Documents folder.
            var newFileId = Guid.NewGuid().ToString();
            // Only a content type exactly equal to "application/pdf" takes the PDF path.
            var isPdf = (file.ContentType == "application/pdf");
            var hasAdditionalInfo = additionalInfo != null;

            if (!isPdf)
            {
                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, file.Id, BlobStorageFolders.Documents, newFileId);
                var blobInfo = await blobStorage.GetBlobInfoAsync(BlobStorageFolders.Documents, newFileId);
                // The length is checked after copying, so an empty upload is rejected with its
                // file name.
                if (blobInfo.Length == 0)
                    throw exception.Api(ErrorCodes.Document_Empty,
                        new { FileName = file.Name });
                return (blobInfo, key, null);
            }

            // The stamp is allowed when the configuration enables it or a notary type is given. It
            // is never added for envelopes or when additional info is filled in.
            var canAddValidationStamp = (validationStampConfig.Value.Enabled || notaryType != null) && !isEnvelope && !hasAdditionalInfo;

            var workingFile = await blobStorage.OpenWorkingFileAsync(BlobStorageFolders.Uploads, file.Id);
            bool? isSigned;
            // Each `TransformAsync` returns a new working file, which is assigned back. The
            // finally block therefore disposes whichever file is current.
            try
            {
                // The transforms run in this fixed order: normalize, strip JavaScript, fill fields
                // and metadata, watermark, then stamp. The stamp is therefore applied to the
                // content produced by all the earlier steps.
                if (appGeneralConfig.NormalizePdfs)
                    workingFile = await workingFile.TransformAsync((input, output) => documentMarkService.NormalizePdf(input, output, file.Name));

                if (appGeneralConfig.RemoveJsFromPdfs)
                    workingFile = await workingFile.TransformAsync(PdfStructureUtils.RemoveJs);

                if (hasAdditionalInfo)
                    workingFile = await workingFile.TransformAsync((input, output) => documentMarkService.FillFieldsAndMetadata(input.OpenRead(), output, documentType, additionalInfo!));

                if (homologationWatermarkConfig.Value.Enabled)
                    workingFile = await workingFile.TransformAsync((input, output) => homologationWatermarkService.WriteOnUpload(input, output, file.Name));

                if (canAddValidationStamp)
                    workingFile = await workingFile.TransformAsync((input, output) => addValidationStampAsync(input, output, file, key, signers, rules, tags, notaryType, validationStamp, subscriptionId));

                // Inspection reads the final transformed file. A null result leaves `isSigned`
                // null and skips recording page count and anchors.
                var inspection = inspectPdf(workingFile, file.Name, anchors ?? Array.Empty<PdfTextAnchor>());
                isSigned = inspection?.IsSigned;

                await using var contentStream = workingFile.OpenRead();

                var blobInfo = await blobStorage.PutAndComputeDigestAsync(BlobStorageFolders.Documents, newFileId, contentStream);
                if (inspection != null)
                {
                    // Page count and anchor occurrences are stored under the new blob id, not the
                    // upload id.
                    signatureSheetService.RememberPageCount(newFileId, inspection.PageCount);
                    anchoredMarkService.RememberOccurrences(newFileId, inspection.AnchorOccurrences);
                }

                if (blobInfo.Length == 0)
                    throw exception.Api(ErrorCodes.Document_Empty,
                        new { FileName = file.Name });

                return (blobInfo, key, isSigned);
            }
            finally
            {
                await workingFile.DisposeAsync();
            }
        }
        /// <summary>
        /// Any exception is logged as a warning and turned into null, so a PDF that cannot be read
        /// does not stop the upload.
        /// </summary>
        PdfInspection? inspectPdf(WorkingFile pdf, string name, IReadOnlyCollection<PdfTextAnchor> anchors)
        {
            try
            {
                return PdfInspection.Read(pdf, anchors, logger, name);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Could not check whether the file {FileName} is already signed", name);
                return null;
            }
        }
        async Task requireRootPermissionIfUserAsync(System.Security.Claims.ClaimsPrincipal claims, Permissions permission)
        {
            // Only agents of type `User` must hold the permission on the root subscription; any
            // other agent passes without a check.
            if (business.CurrentAgent is User)
                await authService.RequirePermissionAsync(claims, SubscriptionSpecifier.Root, permission);
        }
        async Task<OrganizationTagsSettingsJson?> getOrganizationTagsSettingsAsync(Guid subscriptionId)
        {
            // The tag settings are stored as JSON referenced by a storage id setting. A null or
            // empty id means the organization has no tag rules.
            var storageId = await settingService.GetValueAsync(Constants.Settings.OrganizationTagsSettingsJsonStorageId, subscriptionId: subscriptionId);
            if (string.IsNullOrEmpty(storageId))
                return null;

            return await jsonService.GetOrganizationTagsSettingsAsync(storageId);
        }
        async Task validateTagRequirementAsync(Subscription sub, List<DocumentTagData>? tags, DocumentValidationOverrides? overrides)
        {
            var isOverrideRequested = overrides is not null && (overrides.DisableTagRequirement || overrides.DisableRegisteredTagLabelsRequirement);
            // Overrides may be requested only by a Manager agent. This is asserted before the
            // settings lookup, so the check applies even when no settings exist.
            exception.Assert(!isOverrideRequested || business.CurrentAgent?.Type == AgentTypes.Manager, ErrorCodes.General_NotAllowed);

            var settings = await getOrganizationTagsSettingsAsync(sub.Id);
            if (settings == null) return;
            if (settings.RequireTagOnDocumentCreation)
            {
                if (overrides?.DisableTagRequirement != true)
                {
                    // A tag counts only when both its label and its value are non-blank.
                    var hasTag = tags != null && tags.Any(t => !string.IsNullOrWhiteSpace(t.Label) && !string.IsNullOrWhiteSpace(t.Value));
                    if (!hasTag) throw exception.Api(ErrorCodes.Document_TagRequired);
                }
            }
            if (overrides?.DisableRegisteredTagLabelsRequirement != true)
            {
                // Labels of all supplied tags are checked, including tags that do not count toward
                // the requirement above.
                validateTagLabelsAreRegistered(settings, tags?.Select(t => t.Label));
            }
        }
        void validateFolderRequirement(Subscription sub, Folder? folder, DocumentValidationOverrides? overrides)
        {
            var isOverrideRequested = overrides is not null && overrides.DisableRequireFolderOnDocumentCreation;
            // Only a Manager may ask to skip the folder rule. Once allowed, the override skips the
            // check entirely.
            exception.Assert(!isOverrideRequested || business.CurrentAgent?.Type == AgentTypes.Manager, ErrorCodes.General_NotAllowed);

            if (isOverrideRequested) return;

            if (folder == null && subscriptionService.CheckRequireFolderOnDocumentCreation(sub))
                throw exception.Api(ErrorCodes.Document_FolderRequired);
        }
        string? buildOverridesEventDetails(DocumentValidationOverrides? overrides)
        {
            // The overrides are serialized to JSON for event details; without overrides, no
            // details are recorded.
            if (overrides != null) return JsonConvert.SerializeObject(overrides);
            return null;
        }
        async Task validateTagLabelsForUpdateAsync(Document document, UpdateDocumentInformationsRequest request)
        {
            var addedTags = request.AddedTags ?? new List<DocumentTagData>();
            var editedTags = request.EditedTags ?? new List<DocumentTagModel>();

            // Nothing to check when no tags are added or edited. This also avoids loading the
            // settings.
            if (addedTags.Count == 0 && editedTags.Count == 0) return;

            var settings = await getOrganizationTagsSettingsAsync(document.SubscriptionId);
            if (settings == null) return;

            var existingLabelsById = (document.DocumentTags ?? new List<DocumentTag>()).ToDictionary(t => t.Id, t => t.Label);
            // Added labels are always checked. An edited tag is checked only if its id is unknown
            // or its label changed. For example, existing tag 5 "Dept" kept as "Dept" is skipped,
            // but renamed to "Area" it is validated.
            var labelsToValidate = addedTags.Select(t => t.Label)
                .Concat(editedTags.Where(t => !existingLabelsById.TryGetValue(t.Id, out var existingLabel) || existingLabel != t.Label).Select(t => t.Label));

            validateTagLabelsAreRegistered(settings, labelsToValidate);
        }
        void validateTagLabelsAreRegistered(OrganizationTagsSettingsJson? settings, IEnumerable<string?>? labels)
        {
            // Runs only when settings exist and require registered labels.
            if (settings?.RequireRegisteredTagLabels != true) return;

            // Registered labels and candidate labels are both trimmed and compared ignoring case,
            // so " Region " matches "region".
            var registeredLabels = (settings.TagLabels ?? new List<string>()).Select(l => l?.Trim()).ToList();
            // Blank labels are ignored. The first unregistered label found is the one reported in
            // the error.
            var unregisteredLabel = (labels ?? Array.Empty<string?>())
                .Select(label => label?.Trim())
                .FirstOrDefault(label => !string.IsNullOrWhiteSpace(label) && !registeredLabels.Contains(label, StringComparer.OrdinalIgnoreCase));

            if (unregisteredLabel != null)
                throw exception.Api(ErrorCodes.Document_TagLabelNotRegistered,
                    new { Name = unregisteredLabel });
        }
    }
}
