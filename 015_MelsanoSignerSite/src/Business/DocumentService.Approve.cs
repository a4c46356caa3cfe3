/*
 * Handles approval of flow actions and what follows it: moving the document to its next step,
 * concluding or refusing it, recomputing its status, and serving public and centralized ticket
 * information. A public approval decodes its ticket, validates it and resolves the acting user,
 * then runs the shared approval path. That path checks mark positions and document state, stamps
 * marks, completes the action, advances the flow, records the transaction and event, saves, and
 * only then enqueues follow-up jobs. Concluding a document can sign it with a service certificate.
 * The centralized methods decode a multi-participant ticket, filter the document's participants,
 * and issue per-participant tickets and URLs.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Approval;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Extensions;
using Melsano.Signer.Site.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FlowActionTicketDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto.FlowActionTicketDto;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Returns the blob key and hash of the stored evidences file. When raw bytes are given
        /// they are saved through the byte overload and the import data is ignored; otherwise
        /// `evidences` is dereferenced and must not be null.
        /// </summary>
        private async Task<(string SignatureFileBlobStorageKey, string SignatureHash)> saveEvidencesFileAsync(EvidencesImportData evidences, byte[] evidenceBytes)
        {
            if (evidenceBytes != null)
            {
                return await saveEvidencesFileAsync(evidenceBytes);
            }

            SignatureEvidencesModel signatureEvidences = new()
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

            // The signature image is optional; when present, its content is read from the uploads
            // folder by its id and embedded with its content type.
            if (evidences.SignatureImage != null)
            {
                signatureEvidences.SignatureImage = new EvidenceFileModel
                {
                    MimeType = evidences.SignatureImage.ContentType,
                    Content = await blobStorage.GetAsync(BlobStorageFolders.Uploads, evidences.SignatureImage.Id)
                };
            }

            return await SaveEvidencesFileAsync(signatureEvidences);
        }

        /// <summary>
        /// Loads the document by key, passing the caller's IP, and decodes the action id and
        /// optional rule user id from the ticket. It validates the request with no ticket
        /// destination email and resolves the acting user before running the shared approval.
        /// </summary>
        public async Task PublicApproveAsync(string key, PublicApprovalRequest request, string ipAddress)
        {
            Document doc = await documentRepository.SelectByKeyAsync(key, ipAddress);
            (Guid flowActionId, Guid? ruleUserId) = await flowActionTicketProvider.DecodeFlowActionIdsFromTicketAsync(request.Ticket, request.FlowActionId);
            FlowAction flowAction = approverService.ValidateApprovalRequest(doc, flowActionId, ticketDestinationEmail: null);
            User user = flowActionService.GetActionUser(flowAction, ruleUserId);

            await ApproveAsync(doc, flowAction, user, request.SignatureInitialsPositions, request.InitialsImage);
        }

        /// <summary>
        /// Shared approval path. Its order matters: position checks, document state checks, rule
        /// membership, mark stamping, action completion, flow advance, transaction and event
        /// recording, save, and finally job enqueueing.
        /// </summary>
        public async Task ApproveAsync(Document doc, FlowAction flowAction, User user,
            List<DocumentMarkPositionModel> signatureInitialsPositions = null, ImageUploadModel initialsImage = null,
            bool disableNotifications = false, bool? disablePendingActionNotifications = null)
        {
            // Position checks run before the canceled, expired and paused checks, so a position
            // error can surface even on a canceled document.
            await RejectSignerPositionsIfBlockedAsync(doc, null, signatureInitialsPositions);
            bool isSignerPositioningEnabled = subscriptionService.IsSignerPositioningEnabled(doc);

            await checkIfMarkHasBeenPositionedAsync(signatureInitialsPositions, doc, flowAction, isSignerPositioningEnabled);

            // State checks run in a fixed order, so a document that is both canceled and expired
            // reports OperationCanceled.
            if (doc.IsCanceled)
            {
                throw exception.Api(ErrorCodes.OperationCanceled);
            }
            if (doc.IsExpired)
            {
                throw exception.Api(ErrorCodes.OperationExpired);
            }
            if (doc.IsPaused)
            {
                throw exception.Api(ErrorCodes.PausedDocumentDeniesOperation);
            }

            List<DocumentMarkDto> marksDto;
            // For rule approvals the user must be a member of the rule, and that member must not
            // have already approved or refused. Plain Approver actions skip this check.
            if (flowAction is ApproverRule approverRule)
            {
                ApproverRuleUser approverRuleUser = approverRule.ApproverRuleUsers.FirstOrDefault(aru => aru.UserId == user.Id)
                    ?? throw exception.Api(ErrorCodes.UserIsNotMemberOfApproverRule, new { userId = user.Id });
                if (approverRuleUser.IsApproved || approverRuleUser.IsRefused)
                {
                    throw exception.Api(ErrorCodes.ApproverRuleIsCompleted);
                }
            }

            // Marks are computed and applied to the document entity before the action is
            // completed, so the stamped marks are saved along with the approval.
            marksDto = await updateMarksToBeStampedAsync(doc, flowAction, user, null,
                signatureInitialsPositions,
                initialsImage: initialsImage);

            applyChangesToDocumentMarks(doc, marksDto);

            // The action must be completed first, because updateDocumentFlowAsync reads action
            // statuses to decide whether the flow can move on.
            await flowActionService.CompleteAsync(doc, flowAction, user, disableNotifications);
            await updateDocumentFlowAsync(doc, user, disableNotifications, disablePendingActionNotifications);

            // The approval transaction is recorded against the Approver itself, or, for rule
            // approvals, against the acting member's rule-user entry.
            if (flowAction is Approver approver)
            {
                await transactionService.CreateApprovalAsync(doc, approver);
            }
            else if (flowAction is ApproverRule approvedRule)
            {
                await transactionService.CreateApprovalAsync(doc, approvedRule.ApproverRuleUsers.FirstOrDefault(aru => aru.UserId == user.Id));
            }

            await business.AddEventAsync(EventTypes.DocumentApproved, doc, user,
                $"Document approved by {user.Name} (UserId: {user.Id}, ActionId: {flowAction.Id})");

            // Jobs are enqueued only after the save succeeds; if SaveChangesAsync throws, no jobs
            // are queued.
            await dbContext.SaveChangesAsync();
            await enqueueUpdateActionJobsAsync(doc, flowAction, user);
        }

        /// <summary>
        /// Does nothing while any action is still InProgress or the document is Refused. Otherwise
        /// it either releases the next step or ends the flow.
        /// </summary>
        private async Task updateDocumentFlowAsync(Document doc, Agent agent, bool disableNotifications = false,
            bool? disablePendingActionNotifications = null)
        {
            bool hasActionInProgress = doc.FlowActions.Any(fa => fa.Status == ActionStatus.InProgress);
            var notificationDict = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();

            if (!hasActionInProgress && doc.Status != DocumentStatus.Refused)
            {
                // An action counts as pending when it is neither Completed nor Refused.
                bool hasPendingAction = doc.FlowActions.Any(fa => fa.Status != ActionStatus.Completed 
                    && fa.Status != ActionStatus.Refused);                
                if (hasPendingAction)
                {
                    // The next step is the lowest step among Waiting actions. For example, with
                    // step 1 Completed and steps 2 and 3 Waiting, nextStep is 2.
                    int nextStep = doc.FlowActions.Where(fa => fa.Status == ActionStatus.Waiting).Min(fa => fa.Step);

                    // An explicit disablePendingActionNotifications wins; when it is null,
                    // disableNotifications is used. For example, disableNotifications=true with
                    // disablePendingActionNotifications=false still fans out.
                    bool suppressPendingActionFanout =
                       disablePendingActionNotifications.GetValueOrDefault(disableNotifications);
                    setStepPendingAndCreateNotifications(doc, nextStep, notificationDict, 
                        suppressPendingActionFanout);

                    // When not suppressed, reminders are created for every action in the released
                    // step. When suppressed, the step's operators are deferred to a batch
                    // notification instead. The collected notifications are created in both cases.
                    if (!suppressPendingActionFanout)
                    {
                        List<Guid> nextFlowActionIds = doc.FlowActions
                            .FindAll(f => f.Step == nextStep)
                            .ConvertAll(f => f.Id);
                        await reminderService.CreateAsync(nextFlowActionIds, doc.Subscription);

                    }
                    else
                    {
                        notificationService.DeferOperatorsOfReleasedStepToBatchNotification(doc, nextStep);
                    }

                    await notificationService.CreateNotificationsAsync(notificationDict);
                }
                else
                {
                    // With nothing pending, and with the refusal-tolerant setting on, a flow where
                    // no action completed (every action was refused) refuses the document with an
                    // empty reason. Any other case concludes it.
                    if (appGeneralConfig.AllowFlowActionRefusalToNotRefuseDocument && !doc.FlowActions.Any(fa => fa.Status == ActionStatus.Completed))
                    {
                        await RefuseDocumentAsync(null, null, doc, agent, string.Empty, disableNotifications);
                    }
                    else
                    {
                        await concludeDocumentFlowAsync(doc, agent, disableNotifications);
                    }
                }
            }
        }

        /// <summary>
        /// Sets EndingFlow and stamps the update time. With an external flow, only an event is
        /// recorded and the document stays in EndingFlow; otherwise it is concluded at once.
        /// </summary>
        private async Task concludeDocumentFlowAsync(Document doc, Agent agent, bool disableNotifications = false)
        {
            doc.Status = DocumentStatus.EndingFlow;
            doc.UpdateDate = DateTimeOffset.Now;

            if (doc.HasExternalFlow)
            {
                await business.AddEventAsync(EventTypes.DocumentAscendedEndingFlow, doc, agent);
            }
            else
            {
                await concludeDocumentAsync(doc, agent, disableNotifications);
            }
        }

        /// <summary>
        /// Electronic-signature documents with at least one signer are signed with the service
        /// certificate. The signed file updates the signed document, the signature sheet is frozen
        /// from it, and the hash is stored before the status becomes Concluded.
        /// </summary>
        private async Task concludeDocumentAsync(Document doc, Agent agent, bool disableNotifications = false)
        {
            if (doc.SignatureType == SignatureTypes.ElectronicSignature
                && doc.FlowActions.GetSignersCount() > 0)
            {
                PKCertificateWithKey certificateWithKey = await electronicSignatureCertificateService.GetCertificateAsync();
                CompletedDocumentSignatureDto completedSignature = await SignDocWithCertificateAsync(doc,
                    null, null, null, certificateWithKey, null, null);

                await signedDocumentService.UpdateAsync(doc.SignedDocument, completedSignature.SignedFile);
                await signatureSheetService.FreezeAsync(doc, completedSignature.SignedFile);
                doc.SignatureHash = completedSignature.SignatureHash;
            }

            doc.Status = DocumentStatus.Concluded;

            await business.AddEventAsync(EventTypes.DocumentConcluded, doc, agent);
            // disableNotifications skips participant, operator, observer and welcome messages.
            // NotifyConclusion chooses between notifying all participants plus operators, or
            // observers only.
            if (!disableNotifications)
            {
                if (appGeneralConfig.NotifyConclusion)
                {
                    await notificationService.NotifyAllParticipantsConcludedDocumentAsync(doc);
                    await notificationService.NotifyOperatorsConcludedDocumentAsync(doc);
                }
                else
                {
                    await notificationService.NotifyObserversConcludedDocumentAsync(doc);
                }

                notificationService.NotifyUsersThatShouldReceiveWelcomeMessage(doc);
            }

            // Notified emails are handled outside the disableNotifications check, so they are
            // notified even when other notifications are disabled.
            List<NotifiedEmailData> documentNotifiedEmails = await jsonService.GetDocumentNotifiedEmailsWithLanguageAsync(doc.NotifiedEmailsJsonStorageId);
            await notificationService.NotifyNotifiedEmailsConcludedDocumentAsync(doc, documentNotifiedEmails);
        }

        /// <summary>
        /// Recomputes status in memory only, with no events, notifications or save. Without the
        /// refusal-tolerant setting, any refused action makes the document Refused. Unlike
        /// updateDocumentFlowAsync, the next step here is taken from every pending action, not just
        /// Waiting ones.
        /// </summary>
        public void RecalculateDocumentStatus(Document doc)
        {
            if (!appGeneralConfig.AllowFlowActionRefusalToNotRefuseDocument
                && doc.FlowActions.Any(fa => fa.Status == ActionStatus.Refused))
            {
                doc.Status = DocumentStatus.Refused;
                return;
            }

            var pendingActions = doc.FlowActions.Where(fa => fa.Status != ActionStatus.Completed 
                && fa.Status != ActionStatus.Refused);
            if (pendingActions.Any())
            {
                int nextStep = pendingActions.Select(fa => fa.Step).Min();
                flowActionService.SetStepPending(doc, nextStep);
                doc.Status = DocumentStatus.InProgress;
            }
            else
            {
                // Mirrors the end-of-flow rule in updateDocumentFlowAsync: with the setting on and
                // no completed action the document is Refused, otherwise Concluded.
                if (appGeneralConfig.AllowFlowActionRefusalToNotRefuseDocument && !doc.FlowActions.Any(fa => fa.Status == ActionStatus.Completed))
                {
                    doc.Status = DocumentStatus.Refused;
                }
                else
                {
                    doc.Status = DocumentStatus.Concluded;
                }
            }
        }


        /// <summary>
        /// An expired ticket returns a model carrying only the expiry flag, before the action
        /// lookup. Otherwise the ticket's action must belong to the document.
        /// </summary>
        public async Task<PublicActionInfoModel> GetPublicInfoAsync(string key, string ticket, bool getPendingSignatureTickets,
            string ipAddress)
        {
            Document doc = await documentRepository.SelectByKeyAsync(key, ipAddress);
            FlowActionTicketDto ticketData = await flowActionTicketProvider.DecodeAsync(ticket);

            if (ticketData.IsExpired)
            {
                return new PublicActionInfoModel() { IsTicketExpired = true };
            }

            FlowAction flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == ticketData.FlowActionId)
                ?? throw exception.Api(ErrorCodes.FlowActionNotFound);
            await attachmentRepository.LoadPublicAttachmentsAsync(doc);

            // Pending signature tickets are requested only when the caller asks and the ticket has
            // no centralized origin.
            return await GetPublicActionInfoModel(flowAction, doc, ticketData, ticket, getPendingSignatureTickets && ticketData.CentralizedOrigin == null);
        }

        /// <summary>
        /// The centralized ticket must belong to this document, and the participant is matched by
        /// flow action id and rule user id among the participants the ticket allows.
        /// </summary>
        public async Task<CentralizedParticipantTicketResponse> GetCentralizedParticipantTicketAsync(
            string key, CentralizedParticipantTicketRequest request, string ipAddress)
        {
            Document doc = await documentRepository.SelectByKeyAsync(key, ipAddress);
            CentralizedFlowActionTicketDto centralized = await flowActionTicketProvider.DecodeCentralizedAsync(request.Ticket, true);
            exception.Assert(centralized.DocumentId == doc.Id, ErrorCodes.CentralizedTicketDoesNotMatchDocument);

            List<DocumentParticipant> participants = centralized.Filter(DocumentParticipant.Of(doc));
            DocumentParticipant participant = participants.FirstOrDefault(p => p.Matches(request.FlowActionId, request.RuleUserId))
                ?? throw exception.Api(ErrorCodes.CentralizedTicketDoesNotMatchDocument);

            bool digitalSignatureOnly = await centralizedLinkRequiresDigitalSignatureAsync(doc);
            // Only participants who have not yet acted are validated, so a completed or refused
            // participant still receives a ticket.
            if (!hasActed(participant))
            {
                validateCentralizedParticipantCanAct(doc, participant, digitalSignatureOnly);
            }

            // The digital-only restriction is carried into the ticket only for non-approval
            // participants.
            string participantTicket = await flowActionTicketProvider.IssueCentralizedParticipantTicketAsync(
                participant, centralized, digitalSignatureOnly: digitalSignatureOnly && !participant.IsApproval);

            // Audience text for the event: "single link", or the operator's recipient email.
            string audience = centralized.IsSingleLink ? "single link" : $"operator: {centralized.RecipientEmail}";
            business.AddEvent(EventTypes.CentralizedLinksRequested, doc,
                $"participant: {socialNameFormatter.GetDisplayName(participant.User)} | {audience}");
            // The event is saved before the URL is built; approval participants get the approval
            // page and all others the signature page.
            await dbContext.SaveChangesAsync();

            Uri publicUri = participant.IsApproval
                ? mailFormatter.GetPublicApprovalUri(doc.Key, participantTicket)
                : mailFormatter.GetPublicSignatureUri(doc.Key, participantTicket);

            return new CentralizedParticipantTicketResponse { Ticket = participantTicket, Url = publicUri.AbsoluteUri };
        }

        /// <summary>
        /// A participant has acted once their status is Completed or Refused.
        /// </summary>
        private static bool hasActed(DocumentParticipant participant)
        {
            return participant.Status is ActionStatus.Completed or ActionStatus.Refused;
        }

        private void validateCentralizedParticipantCanAct(Document doc, DocumentParticipant participant,
            bool digitalSignatureOnly)
        {
            flowActionService.ValidateIsPendingForUser(participant.FlowAction, participant.User);
            // When centralized links require digital signatures, a participant whose action
            // requires an electronic signature is rejected.
            exception.Assert(!digitalSignatureOnly || !requiresElectronicSignature(doc, participant.FlowAction),
                ErrorCodes.CentralizedDigitalSignatureOnlyRequiresIcpBrasil);
        }

        /// <summary>
        /// Expiry is checked before the document match, so an expired ticket for another document
        /// still returns the expired model. The filtered participant list must not be empty.
        /// </summary>
        public async Task<CentralizedSigningInfoModel> GetCentralizedInfoAsync(string key, string ticket, string ipAddress)
        {
            Document doc = await documentRepository.SelectByKeyAsync(key, ipAddress);
            CentralizedFlowActionTicketDto centralized = await flowActionTicketProvider.DecodeCentralizedAsync(ticket);

            if (centralized.IsExpired)
            {
                return new CentralizedSigningInfoModel { IsTicketExpired = true };
            }

            exception.Assert(centralized.DocumentId == doc.Id, ErrorCodes.CentralizedTicketDoesNotMatchDocument);

            List<DocumentParticipant> participants = centralized.Filter(DocumentParticipant.Of(doc));
            exception.Assert(participants.Count > 0, ErrorCodes.ParticipantNotFound);

            List<CentralizedParticipantModel> participantModels = participants
                .Select(p => new CentralizedParticipantModel
                {
                    FlowActionId = p.FlowAction.Id,
                    RuleUserId = p.RuleUserId,
                    Type = p.Type,
                    Step = p.FlowAction.Step,
                    Name = socialNameFormatter.GetDisplayName(p.User),
                    Identifier = p.User.Identifier,
                    Status = p.Status,
                    RequiresElectronicSignature = requiresElectronicSignature(doc, p.FlowAction)
                })
                .ToList();

            return new CentralizedSigningInfoModel
            {
                Document = mc.ToInfoModel(doc, ipAddress: null),
                DocumentStatus = doc.Status,
                IsDocumentPaused = doc.IsPaused,
                DigitalSignatureOnly = await centralizedLinkRequiresDigitalSignatureAsync(doc),
                CompletedCount = participantModels.Count(p => p.Status == ActionStatus.Completed),
                TotalCount = participantModels.Count,
                Participants = participantModels
            };
        }

        private Task<bool> centralizedLinkRequiresDigitalSignatureAsync(Document doc)
        {
            return settingService.ResolveCentralizedLinkRequiresDigitalSignatureAsync(doc.SubscriptionId);
        }

        /// <summary>
        /// docAllowsElectronicSignature is false only when the type is DigitalSignature and the
        /// security context sets AllowDigitalSignature to false. A null context or a null flag
        /// keeps it true.
        /// </summary>
        private bool requiresElectronicSignature(Document doc, FlowAction flowAction)
        {
            bool docAllowsElectronicSignature = doc.SignatureType != SignatureTypes.DigitalSignature
                || doc.SecurityContext?.AllowDigitalSignature != false;

            return DocumentParticipant.RequiresElectronicSignature(doc, flowAction,
                docAllowsElectronicSignature, electronicSignatureConfig.Value.IsRequired);
        }
    }
}
