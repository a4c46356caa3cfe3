using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Refusal;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using EntityDocument = Melsano.Signer.Site.Entities.Document;
using EntityDocumentUser = Melsano.Signer.Site.Entities.DocumentUser;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Builds the full DocumentModel from a loaded document, resolving organization settings and biometric requirements per flow action.
        /// </summary>
        public async Task<DocumentModel> GetDocumentModelAsync(EntityDocument document, ClaimsPrincipal claims)
        {
            await authService.RequirePermissionAsync(claims, document, Melsano.Signer.Api.Permissions.DocumentInfo);

            List<Melsano.Signer.Site.Entities.DocumentFile> files = null;
            if (document.IsEnvelope)
            {
                // Envelope parts are loaded only for envelopes; for other documents, null is
                // passed to the mapper.
                files = await documentFileRepository.SelectByDocumentIdAndTypeAsync(document.Id, DocumentFileTypes.EnvelopePart);
            }

            var notifiedEmails = await jsonService.GetDocumentNotifiedEmailsWithLanguageAsync(document.NotifiedEmailsJsonStorageId);

            await attachmentService.LoadAttachmentsForUserAsync(claims, document);
            EntityDocumentUser docUser = document.DocumentUsers.FirstOrDefault(
                du => du.UserId == claims.GetAgentId()
            );

            var organizationGeneralSettings = await settingService.GetOrganizationGeneralSettingsAsync(document.SubscriptionId);
            var hideDownloadOptionForPendingDocuments = subscriptionService.CheckHideDownloadOptionForPendingDocuments(organizationGeneralSettings);
            var showSignerIdentifier = await settingService.ResolveShowSignerIdentifierAsync(organizationGeneralSettings);
            var signerPositioningEnabled = subscriptionService.IsSignerPositioningEnabled(document);
            var automaticSignaturePositioning = await subscriptionService.GetAutomaticSignaturePositioningAsync(document);

            DocumentModel documentModel = mc.ToModel(document, docUser, claims, hideDownloadOptionForPendingDocuments, showSignerIdentifier, signerPositioningEnabled, automaticSignaturePositioning, files, notifiedEmails);
            // The validation type is exposed only while the feature is enabled.
            documentModel.AccessValidationType = documentAccessValidationConfig.Enabled ? document.AccessValidationType : null;
            // Requires both the global feature flag and the organization setting.
            documentModel.CentralizedLinkRequiresDigitalSignature = centralizedLinkConfig.Enabled
                && settingService.ResolveCentralizedLinkRequiresDigitalSignature(organizationGeneralSettings);

            var digitalSignatureAllowed = await flowActionService.IsDigitalSignatureAllowedAsync(document);

            var agentId = claims.GetAgentId();
            bool? requireBiometric = null;

            // A null FlowActions list is treated as empty. First throws if a model action has no
            // matching entity action.
            foreach (var flowActionModel in documentModel.FlowActions ?? new List<FlowActionModel>())
            {
                var flowAction = document.FlowActions.First(fa => fa.Id == flowActionModel.Id);
                flowActionModel.CanSignElectronically = DocumentParticipant.CanSignElectronically(document, flowAction, digitalSignatureAllowed);

                if (flowActionModel.RequireDatavalidAuthenticationToSignElectronically == true
                    && flowAction.Status == ActionStatus.Pending)
                {
                    // Only a signer's user, or the rule user matching the agent, qualifies. Other
                    // action types yield null and are skipped.
                    var user = (flowAction as Melsano.Signer.Site.Entities.Signer)?.User
                        ?? (flowAction as SignRule)?.SignRuleUsers.FirstOrDefault(sru => sru.UserId == agentId)?.User
                        ?? null;

                    if (user != null && user.Id == agentId)
                    {
                        // The biometric check runs at most once per call; later matching actions
                        // reuse the cached answer. This is sound because a value is only stored
                        // when the participant's id equals the current agent, so every lookup is
                        // for the same user.
                        flowActionModel.RequireBiometricConsent = requireBiometric ??= await biometricConsentService.IsRequiredForAsync(user);
                    }
                }
            }

            return documentModel;
        }

        /// <summary>
        /// Retrieves the document model by the document's id.
        /// </summary>
        public async Task<DocumentModel> GetDocumentModelByIdAsync(Guid id, ClaimsPrincipal claims)
        {
            EntityDocument document = await documentRepository.SelectByIdAsync(id);

            // Deleted documents remain visible only to holders of IgnoreDocumentAuthorization.
            if (document.IsDeleted && !roleAuthorizationService.HasPermission(claims, Melsano.Signer.Api.Permissions.IgnoreDocumentAuthorization, document))
            {
                throw exception.Api(ErrorCodes.DocumentWasDeleted);
            }

            var documentModel = await GetDocumentModelAsync(document, claims);
            if (appGeneralConfig.HideParticipantsListAndOrderOfActionsForNonManagers
                && !roleAuthorizationService.HasPermission(claims, Melsano.Signer.Api.Permissions.DocumentInfoEveryAction, document))
            {
                // When participants are hidden, only the pending signer or sign-rule action is
                // kept. If nothing is pending, FlowActions becomes null rather than an empty list.
                var pendingFlowActionId = documentModel.Pending.SignerId ?? documentModel.Pending.SignRuleId;
                documentModel.FlowActions = pendingFlowActionId != null ? documentModel.FlowActions.FindAll(f => f.Id == pendingFlowActionId) : null;
            }
            return documentModel;
        }

        /// <summary>
        /// Loads the document referenced by an observer ticket, binding the observer as the current agent, and returns its model.
        /// </summary>
        public async Task<DocumentModel> RetrieveDocumentFromObserverTicketAsync(string ticket, ClaimsPrincipal claims)
        {
            var parsedTicket = await observerTicketProvider.DecodeAsync(ticket);

            var document = await documentRepository.SelectByIdAsync(parsedTicket.DocumentId);

            // The observer must belong to the ticket's document; otherwise the caller is treated
            // as not registered.
            var observer = document.Observers.FirstOrDefault(o => o.Id == parsedTicket.ObserverId);
            if (observer == null)
            {
                throw exception.Api(ErrorCodes.UserNotRegisteredInDocument);
            }

            // The agent id must be set before building the model, so that the document user,
            // attachments and biometric checks resolve for the observer rather than the caller.
            claims.SetAgentId(observer.UserId);

            return await GetDocumentModelAsync(document, claims);
        }

        /// <summary>
        /// Gets the refusal information for a document and optional flow action.
        /// </summary>
        public RefusalModel GetRefusal(EntityDocument document, Guid? flowActionId = null, Guid? ruleUserId = null)
        {
            // Without an action id, the first rejected action is used. With an id, that action is
            // used whatever its status, and it may be null.
            FlowAction fa = (
                flowActionId == null
                    ? document.FlowActions.FirstOrDefault(fa => fa.Status == ActionStatus.Rejected)
                    : document.FlowActions.FirstOrDefault(fa => flowActionId.Value == fa.Id)
            );

            DateTimeOffset date;
            string? reason = null;
            Melsano.Signer.Site.Entities.Agent reviewer = document.StatusUpdatedBy;

            // A reviewer recorded on the document takes precedence. For rules found through the
            // rejected status, the first user who has not signed, or whose IsApproved is false, is
            // picked; otherwise the first rule user is used. First throws on a rule with no users.
            if (reviewer == null)
            {
                if (flowActionId == null && fa is SignRule rule)
                {
                    reviewer = rule.SignRuleUsers.FirstOrDefault(sru => sru.SignatureDate == null)?.User
                        ?? rule.SignRuleUsers.First().User;
                }
                else if (flowActionId == null && fa is ApproverRule approverRule)
                {
                    reviewer = approverRule.ApproverRuleUsers.FirstOrDefault(aru => aru.IsApproved == false)?.User
                        ?? approverRule.ApproverRuleUsers.First().User;
                }
                else if (fa != null)
                {
                    reviewer = flowActionService.GetActionUser(fa, ruleUserId);
                }
            }

            if (fa != null)
            {
                date = fa.UpdateDate;
                // The action's own reason wins. The per-user reason is read only when a rule user
                // id is given.
                if (!string.IsNullOrEmpty(fa.RefusalReason))
                {
                    reason = fa.RefusalReason;
                }
                else if (ruleUserId != null)
                {
                    reason =
                        (fa is SignRule sr) ? flowActionService.GetSignRuleUser(sr, ruleUserId.Value).RefusalReason :
                        (fa is ApproverRule ar) ? flowActionService.GetApproverRuleUser(ar, ruleUserId.Value).RefusalReason :
                        null;
                }
            }
            else if (document.Status == DocumentStatus.Rejected && document.StatusUpdatedBy != null)
            {
                date = document.UpdateDate;
                reason = document.StatusUpdateReason;
            }
            else
            {
                // Returns null when there is no action and the document was not rejected by a
                // known agent.
                return null;
            }

            var model = new RefusalModel()
            {
                FlowActionId = fa?.Id,
                Reason = reason,
                Date = date,
                UserId = reviewer.Id,
                Name = reviewer.Name
            };

            if (reviewer is Melsano.Signer.Site.Entities.User ur)
            {
                // The identifier is withheld when this participant was added without one. Without
                // an action it is always shown.
                model.Identifier = isParticipantWithoutIdentifier(fa, ur) ? null : ur.Identifier;
                model.EmailAddress = ur.EmailAddress;
            }

            return model;
        }

        private bool isParticipantWithoutIdentifier(FlowAction flowAction, User user)
        {
            if (flowAction == null)
            {
                return false;
            }

            return flowAction.IsIdentifierNotInformedForUser(user);
        }

        /// <summary>
        /// Refuses the document on behalf of the signer/approver identified by the ticket, in this document.
        /// <para>The ticket designates the acting participant.</para>
        /// </summary>
        public async Task PublicRefuseAsync(string key, PublicRefusalRequest request, string ipAddress)
        {
            var doc = await documentRepository.SelectByKeyAsync(key, ipAddress);

            var (flowActionId, ruleUserId) = await flowActionTicketProvider.DecodeFlowActionIdsFromTicketAsync(request.Ticket, request.FlowActionId);
            FlowAction flowAction = flowActionRepository.GetDocumentFlowActionById(doc, flowActionId);
            var user = flowActionService.GetActionUser(flowAction, ruleUserId);

            // Pendency is checked before the centralized-link rule, and both run before anything
            // is changed, so a refused request leaves the document untouched.
            flowActionService.ValidateIsPendingForUser(flowAction, user);

            await assertRefusalAllowedThroughLinkAsync(doc, request.Ticket);

            await RefuseDocumentAsync(ruleUserId, flowAction, doc, user, request.Reason, false);
        }

        private static void clearOperators(EntityDocument doc)
        {
            // Operator emails are cleared on every participant kind. Rule user lists that are null
            // are skipped, and other action types are left unchanged.
            foreach (FlowAction flowAction in doc.FlowActions)
            {
                if (flowAction is Melsano.Signer.Site.Entities.Signer x)
                {
                    x.OperatorEmail = null;
                }
                else if (flowAction is Melsano.Signer.Site.Entities.Approver y)
                {
                    y.OperatorEmail = null;
                }
                else if (flowAction is SignRule z)
                {
                    z.SignRuleUsers?.ForEach(u => u.OperatorEmail = null);
                }
                else if (flowAction is ApproverRule w)
                {
                    w.ApproverRuleUsers?.ForEach(u => u.OperatorEmail = null);
                }
            }
        }

        private async Task assertRefusalAllowedThroughLinkAsync(EntityDocument doc, string ticket)
        {
            // Only tickets issued from a centralized link consult the organization's refusal
            // setting. Any other batch or single ticket returns without a check.
            if (flowActionTicketProvider.IsBatchActionTicket(ticket))
            {
                var batchTicket = await flowActionTicketProvider.DecodeBatchAsync(ticket);
                if (batchTicket.CentralizedOrigin is null)
                {
                    return;
                }
            }
            else
            {
                var soloTicket = await flowActionTicketProvider.DecodeAsync(ticket);
                if (soloTicket.CentralizedOrigin is null)
                {
                    return;
                }
            }

            await assertCentralizedLinkAllowsRefusalAsync(doc.SubscriptionId);
        }

        private async Task assertCentralizedLinkAllowsRefusalAsync(Guid subscriptionId)
        {
            var organizationGeneralSettings = await settingService.GetOrganizationGeneralSettingsAsync(subscriptionId);
            exception.Assert(
                settingService.ResolveCentralizedLinkAllowsRefusal(organizationGeneralSettings),
                ErrorCodes.CentralizedLinkRefusalNotAllowed);
        }

        private async Task refuseFlowActionAsync(EntityDocument document, Melsano.Signer.Site.Entities.Agent agent, string reason, FlowAction flowAction)
        {
            flowActionService.Refuse(flowAction, reason);

            await business.AddEventAsync(EventTypes.FlowActionRejected, document, agent, $"ActionId: {flowAction.Id}\r\n{reason}");
        }

        /// <summary>
        /// ruleUser is dynamic, so it may be any rule-user type with settable RefusalDate and
        /// RefusalReason; a missing member fails only at run time. The rule user, the action and
        /// the document all get the same timestamp.
        /// </summary>
        private void updateRefusalDetails(dynamic ruleUser, DateTimeOffset dateNow, string reason, FlowAction flowAction, EntityDocument document)
        {
            ruleUser.RefusalDate = dateNow;
            ruleUser.RefusalReason = reason;

            flowAction.UpdateDate = dateNow;
            document.UpdateDate = dateNow;
        }

        /// <summary>
        /// Validates envelope files: at least two, the configured maximum and only PDF content.
        /// </summary>
        public void ValidateEnvelopeFiles<T>(string fieldName, List<T> files) where T : UploadModel
        {
            // Count problems are collected as model errors so that both can be reported. A non-PDF
            // content type instead throws at once, by exact string comparison. An empty list adds
            // only the "at least two" error.
            if (files.Count < 2)
            {
                business.AddModelError(fieldName, "The envelope needs at least two files.");
            }

            if (files.Count > envelopesConfig.Value.MaxNumberFiles)
            {
                business.AddModelError(fieldName, $"The number of files is greater than the maximum ({envelopesConfig.Value.MaxNumberFiles}) per envelope");
            }

            if (files.Any(f => f.ContentType != "application/pdf"))
            {
                throw exception.Api(ErrorCodes.InvalidPDFFile);
            }
        }

        private void validateCreateEnvelopeRequest(IBaseCreateEnvelopeRequest request, bool ensureValidModel = true)
        {
            if (string.IsNullOrEmpty(request.EnvelopeName))
            {
                business.AddModelError(nameof(IBaseCreateEnvelopeRequest.EnvelopeName), "The envelope name is required.");
            }

            ValidateEnvelopeFiles(nameof(IBaseCreateEnvelopeRequest.Files), request.Files);

            // When ensureValidModel is false, the collected errors are not raised here, so the
            // caller must call EnsureValidModel.
            if (ensureValidModel)
            {
                business.EnsureValidModel();
            }
        }
    }
}
