/*
 * Completes signatures and approvals on documents and records what they leave behind. The
 * fast-signature path fetches a cloud (TSP) certificate, prepares the upload (normalizing it and
 * optionally adding a validation stamp or manifest), applies marks, signs, and creates the
 * document. Completing a Signer or SignRule action stores evidences and signature data, advances
 * the flow, replaces the signed file, and cleans up CMS blobs. After persisting, it enqueues
 * background jobs for notarization, notifications, webhooks and Telrivik session cancellation.
 * Evidence files are stored as blobs together with a Base64 SHA-256 of the exact stored bytes.
 */
using Hangfire;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Approval;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Extensions;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Providers;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Providers;
using Melsano.Signer.Site.Services.Storage;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.IO;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Security.Cryptography;
using ValidationException = Melsano.Pki.ValidationException;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Gets the certificate first, then builds and signs the file. Whether a reusable cloud
        /// session may be opened, and for how long, comes from the subscription. Returns the signed
        /// stream, the optional signature mark, the document key and the opened session handle,
        /// which is null when no session was opened.
        /// </summary>
        private async Task<(MemoryStream file, DocumentMarkDto markDto, string docKey, CloudSignatureSessionHandle openedHandle)> tspSignFileAsync(
            SignatureFileModel file,
            int? userTimeZoneOffset,
            string code,
            string state,
            string encodedSession,
            string title = null,
            Subscription subscription = null,
            string provider = null,
            bool keepSessionActive = false,
            string clientSessionId = null,
            string clientSessionKey = null
        )
        {
            var user = business.UserAgent();

            var enableSession = subscriptionService.CheckCloudSignatureSessionEnabled(subscription);
            var sessionDurationMinutes = subscriptionService.GetCloudSignatureSessionDurationMinutes(subscription);

            // Only the certificate with its key and the opened session handle are used here; code,
            // state and encodedSession are passed through unchanged.
            var (certificateWithKey, _, _, openedHandle) = await signatureService.GetTspCertificateAsync(
                code,
                state,
                encodedSession,
                subscriptionId: subscription?.Id,
                userId: user?.Id,
                providerName: provider,
                enableCloudSignatureSession: enableSession,
                keepSessionActive: keepSessionActive,
                sessionDurationMinutes: sessionDurationMinutes,
                clientSessionId: clientSessionId,
                clientSessionKey: clientSessionKey);

            (MemoryStream fileStream, string docKey) = await processUploadedFileAsync(file, subscriptionId: subscription?.Id);

            // The returned signature mark may be null; TspFastSignatureAsync checks for that
            // before building its mark list.
            var (signedFile, signatureMark, markDtos) = await setSignaturesAndAuthenticationMarksAsync(fileStream, user, file);

            // Arguments are positional, so their meaning comes only from the parameter order of
            // SignFileWithCertificateAsync; keep that order when changing either side.
            var completedSignature = await signatureService.SignFileWithCertificateAsync(
                signedFile,
                file.ContentType,
                true,
                signatureMark,
                certificateWithKey,
                user,
                userTimeZoneOffset,
                false,
                null,
                null,
                null,
                null,
                title,
                null,
                false,
                false,
                true,
                subscription,
                null,
                file.SignatureImage,
                getDefaultFastSignatureType(),
                null,
                null
            );

            // Persists whatever the context tracked during certificate retrieval and signing,
            // before the caller creates the document.
            await dbContext.SaveChangesAsync();

            return (completedSignature.SignedFile, signatureMark, docKey, openedHandle);
        }

        /// <summary>
        /// Applies exactly one of two treatments: the simplified manifest when the config flag is
        /// on or a notary type is given, otherwise the validation stamp with tags. In both cases
        /// the upload blob (by file.Id) is then copied into OriginalDocuments under docKey.
        /// </summary>
        private async Task<Stream> addValidationStampAsync(
            MemoryStream fileStream,
            FileUploadModel file,
            string docKey,
            List<SignerDto> signers,
            List<SignRuleDto> rules,
            List<DocumentTagData> tags = null,
            NotaryTypes? notaryType = null,
            ValidationStampDto validationStamp = null
        )
        {

            if (validationStampConfig.Value.AddSimplifiedManifest || notaryType.HasValue)
            {
                fileStream = await documentManifestService.WriteSimplifiedManifestAsync(
                    fileStream, docKey, signers, rules, notaryType, validationStamp
                );
            }
            else
            {
                fileStream = await documentMarkService.AddValidationStampAsync(fileStream, docKey, tags,
                    notaryType, validationStamp);
            }
            await blobStorage.CopyAsync(BlobStorageFolders.Uploads, file.Id, BlobStorageFolders.OriginalDocuments,
                docKey);
            return fileStream;
        }

        /// <summary>
        /// Builds the document key and the bytes that will be signed. When no signers are given,
        /// the signer list holds a single entry for the current user with the default identifier
        /// type. Only PDFs can receive the stamp or manifest.
        /// </summary>
        private async Task<(MemoryStream fileStream, string docKey)> processUploadedFileAsync(FileUploadModel upload, List<SignerDto> signers = null, List<SignRuleDto> rules = null, Guid? subscriptionId = null)
        {
            // An upload-supplied key is kept, minus punctuation; otherwise a new code is
            // generated.
            var docKey = !string.IsNullOrEmpty(upload.Key)
                ? EngineUtil.RemovePunctuation(upload.Key)
                : CodeGenerator.Generate();

            var signerList = signers ?? new List<SignerDto>(1)
                {
                    new SignerDto(business.UserAgent(),false,false,Configuration.IdentifierScopeConfigExtensions.GetDefaultIdentifierType(identifierScopeConfig))
                };

            var isPdf = upload.ContentType == "application/pdf";

            // Fetched with normalization requested; this result is used only when stamping takes
            // place.
            var file = await documentMarkService.GetNormalizedOrOriginalBytesAsync(upload, true);

            // Both operands are plain bools, so the non-short-circuit & gives the same result as
            // &&.
            if (validationStampConfig.Value.Enabled & isPdf)
            {
                var validationStamp = await documentMarkService.GetValidationStampConfigAsync(subscriptionId);

                var stamped = await addValidationStampAsync(
                    file,
                    upload,
                    docKey,
                    signerList,
                    rules,
                    validationStamp: validationStamp);

                // addValidationStampAsync returns a Stream, so it is copied back into a
                // MemoryStream to fit the return type.
                file = stamped.ToMemoryStream();
            }
            else
            {
                // On this path the bytes are fetched again, passing isPdf as the flag, so non-PDF
                // uploads are not requested normalized.
                file = await documentMarkService.GetNormalizedOrOriginalBytesAsync(upload, isPdf);
            }

            return (file, docKey);
        }

        /// <summary>
        /// Public entry point for a one-step cloud signature. The permission check sits outside the
        /// try block, so its failures propagate. Inside, only ValidationException becomes a Success
        /// = false response carrying the validation results; any other exception propagates.
        /// </summary>
        public async Task<CompleteFastSignatureResponse> TspFastSignatureAsync(TspFastSignatureRequest request, ClaimsPrincipal claims)
        {
            await requireRootPermissionIfUserAsync(claims, Permissions.ApproveOrSign);

            try
            {
                var (subscription, folder) = await folderService.GetOrCreateFolderToAddDocAsync(
                    request.OrganizationId,
                    request.FolderId,
                    claims,
                    request.NewFolderName);

                var (file, markDto, docKey, openedHandle) = await tspSignFileAsync(
                    request.File,
                    request.UserTimeZoneOffset,
                    request.Code,
                    request.State,
                    request.EncodedSession,
                    request.Title,
                    subscription,
                    request.Provider,
                    request.KeepSessionActive,
                    request.SessionId,
                    request.SessionKey
                );

                var marks = new List<DocumentMarkDto>();
                // No mark was produced, so the document is created with an empty mark list.
                if (markDto != null)
                {
                    marks.Add(markDto);
                }

                var doc = await CreateDocFromFastSignatureAsync(
                                                 file,
                                                 request.File,
                                                 subscription,
                                                 folder,
                                                 request.FolderId,
                                                 request.NewFolderName,
                                                 claims,
                                                 marks,
                                                 docKey,
                                                 request.NotifiedEmails,
                                                 request.NotifiedEmailsData,
                                                 request.Title);


                // Queues only the notifications created with the document that are still NotSent.
                enqueueNotSentNotifications(doc);

                var response = new CompleteFastSignatureResponse
                {
                    Success = true,
                    DocumentId = doc.Id,
                };

                // A session model is returned only when a cloud session was opened; the duration
                // is read again from the subscription settings.
                response.CloudSignatureSession = openedHandle == null ? null : new CloudSignatureSessionHandleModel
                {
                    SessionId = openedHandle.SessionId,
                    Key = openedHandle.Key,
                    ExpiresAtUtc = openedHandle.ExpiresAtUtc,
                    DurationMinutes = subscriptionService.GetCloudSignatureSessionDurationMinutes(subscription)
                };

                return response;
            }
            catch (ValidationException vex)
            {
                return new CompleteFastSignatureResponse
                {
                    Success = false,
                    ValidationResults = mc.ToModel(vex.ValidationResults)
                };
            }
        }

        /// <summary>
        /// Records one user's signature on a Signer or a SignRule member, then advances the flow
        /// and persists everything in one SaveChanges. completedSignature is null for a simple
        /// signature: the type is set to Simple and no thumbprint, hash, file or identifier is
        /// touched. Any other action type throws NotSupportedException.
        /// </summary>
        private async Task completeDocumentSignatureAsync(
            Document doc, FlowAction flowAction,
            CompletedDocumentSignatureDto completedSignature,
            User user, string certThumbprint,
            SignatureEvidencesModel evidences = null,
            bool disableNotifications = false,
            bool? disablePendingActionNotifications = null,
            List<DocumentMarkDto> marks = null,
            bool signedViaTelrivik = false
        )
        {
            string evidencesId = null;
            string evidencesSha256 = null;

            // Evidences go to blob storage before any entity change, so their id and hash can be
            // written onto the action.
            if (evidences != null)
            {
                (evidencesId, evidencesSha256) = await SaveEvidencesFileAsync(evidences);
            }

            switch (flowAction)
            {
                case Entities.Signer signer:
                    if (completedSignature != null)
                    {
                        // Timestamp-type signatures record no certificate thumbprint; a null type
                        // is compared as the enum's default value.
                        signer.SigningCertificateThumbprint = completedSignature.ElectronicSignatureType.GetValueOrDefault() != ElectronicSignatureTypes.Timestamp ? certThumbprint : null;
                        signer.SignatureHash = completedSignature.SignatureHash;
                        signer.SignatureFieldName = completedSignature.SignatureFieldName;
                        signer.ElectronicSignatureType = completedSignature.ElectronicSignatureType;
                    }
                    else
                    {
                        signer.ElectronicSignatureType = ElectronicSignatureTypes.Simple;
                    }
                    signer.EvidencesStorageId = evidencesId;
                    signer.EvidencesSha256 = evidencesSha256;
                    signer.SignedViaTelrivik = signedViaTelrivik;

                    // IsElectronic selects which transaction record is created for this signature.
                    if (signer.IsElectronic)
                    {
                        await transactionService.CreateEletronicSignatureAsync(doc, signer);
                    }
                    else
                    {
                        await transactionService.CreateSignatureAsync(doc, signer);
                    }
                    break;
                case SignRule signRule:
                    // First throws when the user is not among the rule's users, so a SignRule can
                    // only be completed by one of its members.
                    var user_signRuleUser = signRule.SignRuleUsers.First(sru => sru.UserId == user.Id);
                    if (completedSignature != null)
                    {
                        user_signRuleUser.SigningCertificateThumbprint = completedSignature.ElectronicSignatureType.GetValueOrDefault() != ElectronicSignatureTypes.Timestamp ? certThumbprint : null;
                        user_signRuleUser.SignatureHash = completedSignature.SignatureHash;
                        user_signRuleUser.SignatureFieldName = completedSignature.SignatureFieldName;
                        user_signRuleUser.ElectronicSignatureType = completedSignature.ElectronicSignatureType;
                    }
                    else
                    {
                        user_signRuleUser.ElectronicSignatureType = ElectronicSignatureTypes.Simple;
                    }
                    user_signRuleUser.EvidencesStorageId = evidencesId;
                    user_signRuleUser.EvidencesSha256 = evidencesSha256;
                    user_signRuleUser.SignedViaTelrivik = signedViaTelrivik;

                    if (signRule.IsElectronic)
                    {
                        await transactionService.CreateEletronicSignatureAsync(doc, user_signRuleUser);
                    }
                    else
                    {
                        await transactionService.CreateSignatureAsync(doc, user_signRuleUser);
                    }
                    break;
                default:
                    throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
            }

            // Marks changed by the signature take precedence over the ones passed in; if both are
            // null, null is handed to applyChangesToDocumentMarks.
            var markDtos = completedSignature?.ChangedMarks ?? marks;
            applyChangesToDocumentMarks(doc, markDtos);

            // Captured before UpdateAsync, which may point the signed document at a new CMS blob,
            // so the two blobs can be told apart afterward.
            var oldCMSStorageId = doc.SignedDocument.CMSStorageId;

            await flowActionService.CompleteAsync(doc, flowAction, user, disableNotifications);

            await updateDocumentFlowAsync(doc, user, disableNotifications, disablePendingActionNotifications);

            if (completedSignature != null)
            {
                await signedDocumentService.UpdateAsync(doc.SignedDocument, completedSignature.SignedFile);
            }

            try
            {
                await dbContext.SaveChangesAsync();
            }
            catch
            {
                // If the save fails after a new CMS blob was written, that blob is deleted in the
                // background; the original exception is then rethrown.
                if (doc.SignedDocument.CMSStorageId != oldCMSStorageId)
                {
                    jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.CMS, doc.SignedDocument.CMSStorageId, JobCancellationToken.Null));
                }
                throw;
            }

            // Only after a successful save is the replaced CMS blob deleted, and only if one
            // existed and was actually replaced.
            if (oldCMSStorageId != null && oldCMSStorageId != doc.SignedDocument.CMSStorageId)
            {
                jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.CMS, oldCMSStorageId, JobCancellationToken.Null));
            }
            // A certificate signature ends any open Telrivik sessions for this document and
            // action, when that feature is enabled.
            if (completedSignature != null && telrivikConfig.Enabled)
            {
                jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j => j.RunForDocumentAsync(doc.SubscriptionId, doc.Id, flowAction.Id, JobCancellationToken.Null));
            }

            await enqueueUpdateActionJobsAsync(doc, flowAction, user);

            // Runs last, after the document changes are saved, so a failure here does not undo the
            // signature.
            if (completedSignature != null)
            {
                await userService.TryAddIdentifierToUserAsync(user, completedSignature);
            }
        }

        /// <summary>
        /// Schedules follow-up work for a completed action. A concluded document with an external
        /// flow and a notary type gets a notarization job. Pending notifications are queued. When
        /// the subscription has webhook settings, each webhook gets a signed or approved event
        /// depending on the action type, plus a concluded event if the document is concluded.
        /// flowAction may be null, in which case only the concluded event can fire.
        /// </summary>
        private async Task enqueueUpdateActionJobsAsync(Document doc, FlowAction flowAction, User user)
        {
            if (doc.Status == DocumentStatus.Concluded && doc.HasExternalFlow)
            {
                if (doc.NotaryType.HasValue)
                    jobScheduler.Enqueue<INotarizeJob>(j => j.RunAsync(doc.Id, JobCancellationToken.Null));
            }

            enqueueNotSentNotifications(doc);

            // Uses the loaded subscription when present; otherwise it is read from the repository.
            var sub = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId, selectWebhook: false);

            if (!string.IsNullOrEmpty(sub.WebhookSettingsJsonStorageId))
            {
                var webhooks = await webhookService.GetWebhooksAsync(sub);
                if (flowAction != null)
                {
                    switch (flowAction)
                    {
                        case Entities.Signer:
                        case SignRule:
                            foreach (var webhook in webhooks)
                            {
                                // The foreach variable is fresh per iteration, and Hangfire
                                // evaluates the expression's arguments at enqueue time, so each
                                // job carries its own webhook id.
                                jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentSignedAsync(doc.Id,
                                    flowAction.Id, user.Id, webhook.Id, JobCancellationToken.Null));
                            }
                            break;
                        // Approver and ApproverRule share the approved event; other action types
                        // send no per-action webhook.
                        case Approver or ApproverRule:
                            foreach (var webhook in webhooks)
                            {
                                jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentApprovedAsync(doc.Id,
                                    flowAction.Id, user.Id, webhook.Id, JobCancellationToken.Null));
                            }
                            break;
                        default:
                            break;

                    }
                }

                if (doc.IsConcluded)
                {
                    processConcludedWebhook(webhooks, doc);
                }
            }
        }

        /// <summary>
        /// Sends the concluded event to every webhook, either immediately or after the configured
        /// delay. For example, a delay of 30 schedules each job 30 seconds out, while 0 or a
        /// negative value enqueues it at once.
        /// </summary>
        private void processConcludedWebhook(List<WebhookJson> webhooks, Document doc)
        {
            foreach (var webhook in webhooks)
            {
                var callback = (Expression<Func<IWebhookJob, Task>>)(j => j.RunDocumentConcludedAsync(
                   doc.Id, webhook.Id, JobCancellationToken.Null));

                if (appGeneralConfig.DocumentConcludedWebhookDelayInSeconds <= 0)
                {
                    jobScheduler.Enqueue<IWebhookJob>(callback);
                }
                else
                {
                    jobScheduler.Schedule<IWebhookJob>(callback,
                        TimeSpan.FromSeconds(appGeneralConfig.DocumentConcludedWebhookDelayInSeconds));
                }
            }
        }

        private void enqueueNotSentNotifications(Document document)
        {
            foreach (var notification in document.Notifications.Where(n => n.Status == NotificationStatus.NotSent))
            {
                jobScheduler.Enqueue(notification);
            }
        }

        /// <summary>
        /// Serializes the evidences and stores them through the byte overload. By default the
        /// timestamp is overwritten with the current time; imported evidences pass false to keep
        /// their original timestamp.
        /// </summary>
        public async Task<(string evidencesStorageId, string evidencesSha256)> SaveEvidencesFileAsync(
            SignatureEvidencesModel evidences, bool updateTimestamp = true)
        {
            if (updateTimestamp)
            {
                evidences.Timestamp = timeService.GetDateNow();
            }

            var evidenceBytes = evidences.Serialize();

            return await saveEvidencesFileAsync(evidenceBytes);
        }

        /// <summary>
        /// Each call stores a new blob under a fresh GUID, so repeated calls never overwrite
        /// earlier evidences. The hash covers exactly the stored bytes: SHA-256 yields 32 bytes,
        /// which is 44 characters in Base64.
        /// </summary>
        private async Task<(string evidencesStorageId, string evidencesSha256)> saveEvidencesFileAsync(byte[] evidences)
        {
            var evidencesStorageId = Guid.NewGuid().ToString();

            await blobStorage.PutAsync(BlobStorageFolders.SignatureEvidences, evidencesStorageId, evidences);

            string evidencesSha256;

            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(evidences);
                evidencesSha256 = Convert.ToBase64String(hash);
            }

            return (evidencesStorageId, evidencesSha256);
        }

        /// <summary>
        /// Raw bytes, when supplied, are stored as-is and the import data is ignored. Otherwise an
        /// evidences model is rebuilt from the import fields with the current version, and the
        /// signature image is loaded from the uploaded blob.
        /// </summary>
        private async Task<(string evidencesStorageId, string evidencesSha256)> saveEvidencesFileAsync(EvidencesImportData evidences, byte[] evidenceBytes)
        {
            if (evidenceBytes != null) return await saveEvidencesFileAsync(evidenceBytes);

            var signatureEvidences = new SignatureEvidencesModel()
            {
                Version = signatureEvidencesVersionService.GetVersion(),
                Timestamp = evidences.Timestamp,
                AuthenticatedEmail = evidences.AuthenticatedEmail,
                AuthenticatedPhoneNumber = evidences.AuthenticatedPhoneNumber,
                AuthenticationTypes = evidences.AuthenticationTypes,
                Geolocation = evidences.Geolocation,
                IpAddress = evidences.IpAddress,
                AuthenticatedAccessCode = evidences.AuthenticatedAccessCode
            };

            if (evidences.SignatureImage != null)
            {
                signatureEvidences.SignatureImage = new EvidenceFileModel()
                {
                    MimeType = evidences.SignatureImage.ContentType,
                    Content = await blobStorage.GetAsync(BlobStorageFolders.Uploads, evidences.SignatureImage.Id)
                };
            }

            // false keeps the imported timestamp instead of replacing it with the current time.
            return await SaveEvidencesFileAsync(signatureEvidences, false);
        }

        /// <summary>
        /// Approval without a signed-in user: the ticket identifies the flow action and,
        /// optionally, the rule member. The document is read by key with access restrictions off,
        /// so the ticket and ValidateApprovalRequest decide whether this action may be approved.
        /// </summary>
        public async Task PublicApproveAsync(string key, PublicApprovalRequest request, string ipAddress)
        {
            var ticketData = await flowActionTicketProvider.DecodeAsync(request.Ticket, true);

            var doc = await documentRepository.SelectByKeyAsync(key, ipAddress: ipAddress, selectSubscription: true, applyAccessRestrictions: false);

            var action = approverService.ValidateApprovalRequest(doc, ticketData.FlowActionId);

            var actionUser = flowActionService.GetActionUser(action, ticketData.RuleUserId);

            // removeEmailFromList is false on this path, unlike what callers of ApproveAsync may
            // pass elsewhere.
            await ApproveAsync(doc, action, actionUser, request.SignatureInitialsPositions, request.InitialsImage,
                removeEmailFromList: false);
        }
    }
}
