using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.SecurityContexts;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Pdfs;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;

namespace Melsano.Signer.Site.Business
{
    public partial class FlowActionService
    {


        #region Public Methods

        /// <summary>
        /// A step holding a signer that allows TELRIVIK signature must not be shared with other actions.
        /// Only the steps in <paramref name="stepsToValidate"/> are checked, or all of them when it is null.
        /// </summary>
        public void ValidateTelrivikStepExclusivity(List<FlowAction> flowActions, ISet<int> stepsToValidate = null)
        {
            // Steps are grouped over all flow actions, then filtered; with a null set every step
            // is checked. For example, step 2 holding an TELRIVIK signer and an approver fails and
            // reports 2, while a step holding only that signer passes. The type is written as
            // Entities.Signer because a bare Signer would resolve to the Melsano.Signer
            // namespace.
            var ambiguousGroup = flowActions
                .GroupBy(fa => fa.Step)
                .Where(g => stepsToValidate == null || stepsToValidate.Contains(g.Key))
                .FirstOrDefault(g => g.Count() > 1 && g.Any(fa => fa is Entities.Signer s && s.AllowTelrivikSignature));

            exception.Assert(ambiguousGroup == null, ErrorCodes.TelrivikRuleActionsStepExclusive, () => ambiguousGroup?.Key);
        }

        /// <summary>
        /// Checks that the centralized-link feature is enabled and allowed on the document, that every
        /// operator participant has a valid email, and the digital-signature requirement of the organization.
        ///
        /// When <paramref name="statesBeforeEdit"/> is given, the checks run only for the operator
        /// participants whose rule was changed or didn't exist before. Callers that omit the parameter
        /// always get the full check.
        /// </summary>
        public async Task ValidateOperatorsAsync
        (
            Document doc,
            IReadOnlyDictionary<(Guid FlowActionId, Guid? RuleUserId), OperatorState> statesBeforeEdit = null
        )
        {
            // Only participants with a non-blank operator e-mail count as operators. When a
            // baseline is given, unchanged ones are dropped before any check.
            var operators = DocumentParticipant.Of(doc)
                .Where(p => !string.IsNullOrWhiteSpace(p.OperatorEmail))
                .Where(p => statesBeforeEdit == null || changedOperatorRules(doc, p, statesBeforeEdit))
                .ToList();

            // Returning here skips the feature and document checks too, so an edit that adds or
            // changes no operator passes even when the centralized link is disabled.
            if (operators.Count == 0) return;

            exception.Assert(centralizedLinkConfig.Value.Enabled, ErrorCodes.CentralizedLinkFeatureNotAvailable);
            exception.Assert(doc.AllowOperators, ErrorCodes.OperatorsNotAllowedWithoutCentralizedLink);

            foreach (var participant in operators)
            {
                exception.Assert(Validations.IsValidEmail(participant.OperatorEmail), ErrorCodes.InvalidParticipantOperatorEmail, () => participant.OperatorEmail);
            }

            // Only the filtered operators are checked against the digital-signature requirement.
            await validateDigitalSignatureOnlyAsync(doc, operators);
        }

        /// <summary>
        /// A rule counts as changed when its operator email differs from the one before the edit, or when
        /// the participant could not sign electronically before and now can. A missing baseline means the
        /// rule didn't exist before the edit, which counts as changed.
        /// </summary>
        private static bool changedOperatorRules(Document doc, DocumentParticipant participant, IReadOnlyDictionary<(Guid FlowActionId, Guid? RuleUserId), OperatorState> statesBeforeEdit)
        {
            // A participant with no baseline entry under (FlowActionId, RuleUserId) is new to the
            // document and is always checked.
            if (!statesBeforeEdit.TryGetValue(participant.Key, out var before)) return true;

            // The e-mail compare ignores case, so changing only letter case doesn't count as a
            // change. Only a move from unable to able to sign electronically counts, never the
            // reverse. The current state is evaluated as if digital signature were allowed.
            return !string.Equals(before.OperatorEmail, participant.OperatorEmail, StringComparison.OrdinalIgnoreCase) ||
                   (!before.CanSignElectronically && participant.CanSignElectronically(doc, true));
        }

        /// <summary>
        /// Validates the requested centralized-link participants and returns them: each must reference
        /// a flow action of the document with the matching user and be actionable. The selection is
        /// then checked against the organization's digital-signature requirement.
        /// </summary>
        public async Task<List<DocumentParticipant>> ResolveCentralizedLinkParticipantsAsync(Document doc, IEnumerable<CentralizedLinkParticipant> requested)
        {
            // Checked here as well because this method is public and callers can reach it
            // directly.
            exception.Assert(centralizedLinkConfig.Value.Enabled, ErrorCodes.CentralizedLinkFeatureNotAvailable);

            var participants = DocumentParticipant.Of(doc);
            var chosen = new List<DocumentParticipant>();

            foreach (var request in requested)
            {
                // A participant must match both the flow action and the user. A request repeated
                // in the input yields the same participant twice in the result.
                var row = participants.FirstOrDefault(p => p.FlowAction.Id == request.FlowActionId && p.User.Id == request.UserId);

                exception.Assert(row != null && row.IsActionable, ErrorCodes.InvalidParticipantToCentralizedOperation,
                    () => new
                    {
                        request.FlowActionId,
                        request.UserId
                    });

                chosen.Add(row);
            }

            await validateDigitalSignatureOnlyAsync(doc, chosen);

            return chosen;
        }

        /// <summary>
        /// Digital (certificate) signature is allowed unless the document's security context turns
        /// it off; a document without a security context allows it.
        /// </summary>
        public async Task<bool> IsDigitalSignatureAllowedAsync(Document doc)
        {
            if (doc.SecurityContextId == null)
                return true;
            var securityContext = doc.SecurityContext ?? await dbContext.SecurityContexts.FindAsync(doc.SecurityContextId.Value);
            return securityContext?.AllowDigitalSignature != false;
        }

        private async Task validateDigitalSignatureOnlyAsync(Document doc, List<DocumentParticipant> participants)
        {
            // Read per subscription of the document, so the requirement can differ between
            // organizations.
            var requireDigitalSignature = await settingService.ResolveCentralizedLinkRequiresDigitalSignatureAsync(doc.SubscriptionId);

            //Only enforced when the organization requires digital signature on centralized links
            if (!requireDigitalSignature) return;

            var digitalSignatureAllowed = await IsDigitalSignatureAllowedAsync(doc);

            var inconsistent = participants.FirstOrDefault(p => p.CanSignElectronically(doc, digitalSignatureAllowed));

            exception.Assert(inconsistent == null, ErrorCodes.OperatorMustBeAbleToSignElectronically, () => inconsistent?.User?.Name);
        }

        /// <summary>
        /// Issues the centralized link ticket for the selected participants of the document, records
        /// the event and returns the signature URI carrying the ticket.
        /// </summary>
        public async Task<string> GetCentralizedLinkAsync(Document doc, CentralizedLinkRequest request)
        {
            exception.Assert(centralizedLinkConfig.Value.Enabled, ErrorCodes.CentralizedLinkFeatureNotAvailable);
            // A null or empty participant list is rejected before resolution, so no ticket is
            // issued for zero participants.
            exception.Assert(request.Participants != null && request.Participants.Count > 0, ErrorCodes.InvalidParticipantToCentralizedOperation);

            var chosenParticipants = await ResolveCentralizedLinkParticipantsAsync(doc, request.Participants);

            // The ticket carries only the flow action id and the rule user id of each participant.
            var tickets = chosenParticipants
                          .Select
                          (
                              p => new Classes.Dto.FlowActionDto.CentralizedTicketParticipant
                              {
                                  FlowActionId = p.FlowAction.Id,
                                  RuleUserId = p.RuleUserId
                              }
                          )
                          .ToList();

            var ticket = await flowActionTicketProvider.IssueCentralizedSingleLinkTicketAsync
            (
                doc.Id,
                tickets,
                business.AgentUserIdIfAny(),
                business.AgentApplicationIdIfAny()
            );

            // Added before SaveChangesAsync, so the event is persisted by that same call.
            business.AddEvent(EventTypes.CentralizedLinkGenerated, doc);

            await dbContext.SaveChangesAsync();

            return mailFormatter.GetCentralizedSignatureUri(doc.Key, ticket).AbsoluteUri;
        }

        /// <summary>
        /// Checks the flow actions against what the selected signature type allows: simple signatures
        /// reject certificate requirements, and the electronic authentication methods are limited to the
        /// ones enabled for simple signatures in the configuration or, for advanced signatures, to the
        /// ones allowed by the security context.
        /// </summary>
        private async Task validateSignatureTypeAsync(SignatureTypes signatureType, SecurityContextSummary securityContext, List<BaseFlowActionData> flowActions, string modelNamePrefix = null, Guid? subscriptionId = null)
        {
            if (!signatureTypesConfig.Value.Enabled)
                throw exception.Api(ErrorCodes.SignatureTypesFeatureNotAvailable);

            if (signatureType == SignatureTypes.Simple && signatureTypesConfig.Value.Simple.Disabled)
                throw exception.Api(ErrorCodes.SignatureTypeSimpleIsDisabled);

            // Without a subscription id the organization check is skipped.
            if (signatureType == SignatureTypes.Simple && subscriptionId.HasValue && !await subscriptionService.IsOrganizationElectronicSignatureEnabledAsync(subscriptionId.Value))
                throw exception.Api(ErrorCodes.OrganizationElectronicSignatureIsDisabled);

            if (signatureType == SignatureTypes.Simple)
            {
                // With no prefix the path is "flowActions"; with prefix "batch" it is
                // "batch.flowActions".
                var prefix = string.IsNullOrEmpty(modelNamePrefix) ? "flowActions" : modelNamePrefix + ".flowActions";

                for (var i = 0; i < flowActions.Count; i++)
                {
                    var fa = flowActions[i];

                    // Errors are collected rather than thrown, so one action can report all three
                    // certificate problems.
                    if (fa.RequiredCertificateTypeToSign != null)
                    {
                        business.AddIndexedModelError(prefix, i, nameof(BaseFlowActionData.RequiredCertificateTypeToSign), "Certificate type requirements are not allowed for Simple signature type");
                    }

                    if (fa.RequireCompanyCertificate == true)
                    {
                        business.AddIndexedModelError(prefix, i, nameof(BaseFlowActionData.RequireCompanyCertificate), "Company certificate requirement is not allowed for Simple signature type");
                    }

                    if (!string.IsNullOrEmpty(fa.RequiredCompanyIdentifier))
                    {
                        business.AddIndexedModelError(prefix, i, nameof(BaseFlowActionData.RequiredCompanyIdentifier), "Company identifier requirement is not allowed for Simple signature type");
                    }
                }
            }

            // Stays null for Simple without an Authentication section and for any type other than
            // Simple or Advanced. The return below then skips every authentication check.
            AuthenticationTypesModel allowedElectronicTypes = null;

            // E-mail is always allowed for Simple; the other methods follow their configuration
            // flags.
            if (signatureType == SignatureTypes.Simple && signatureTypesConfig.Value.Simple.Authentication is { } simple)
            {
                //Simple signatures allow e-mail plus the authentication methods enabled in the configuration
                allowedElectronicTypes = new AuthenticationTypesModel
                {
                    Email = true,
                    SMS = simple.EnableSmsAuthentication,
                    Whatsapp = simple.EnableWhatsappAuthentication,
                    Datavalid = simple.EnableDatavalidAuthentication,
                    Otp = simple.EnableOtpAuthentication,
                    Pix = simple.EnablePixAuthentication,
                    Selfie = simple.EnableSelfieAuthentication,
                    Liveness = simple.EnableLivenessAuthentication,
                    IdScan = simple.EnableIdScanAuthentication
                };
            }

            if (signatureType == SignatureTypes.Advanced)
            {
                if (securityContext == null)
                    throw exception.Api(ErrorCodes.AdvancedSignatureTypeRequiresEitherAComposedSecurityContextOrSecurityContextData);
                allowedElectronicTypes = securityContext.AllowedElectronicTypes;
            }

            if (allowedElectronicTypes == null)
                return;

            // False when the allowed-types model has no property set to true; then no electronic
            // signature at all is accepted.
            var anyAuthenticationAllowed = securityContextService.GetTrueBooleanProperties(allowedElectronicTypes).Any();

            //Everything the selected signature type can't satisfy is reported individually on the flow
            //action, each pointing to the offending property
            for (var i = 0; i < flowActions.Count; i++)
            {
                var fa = flowActions[i];
                var fieldPrefix = "flowActions";

                if (!string.IsNullOrEmpty(modelNamePrefix))
                    fieldPrefix = modelNamePrefix + "." + fieldPrefix;

                //No electronic signature at all: every e-signature property of the action must go
                if (!anyAuthenticationAllowed)
                {
                    if (fa.AllowElectronicSignature == true || fa.RequireAuthenticatorAppToSignElectronically == true || fa.RequireSmsAuthenticationToSignElectronically == true
                        || fa.RequireWhatsappAuthenticationToSignElectronically == true || fa.RequireSelfieAuthenticationToSignElectronically == true || fa.RequireDatavalidAuthenticationToSignElectronically == true
                        || fa.RequirePixAuthenticationToSignElectronically == true || fa.RequireLivenessAuthenticationToSignElectronically == true || fa.RequireIdScanAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.AllowElectronicSignature),
                            "Electronic signature is not allowed for the selected signature type");
                        // Skipping the remaining checks gives a single error for the action
                        // instead of one per requested method.
                        continue;
                    }
                }

                //E-mail not allowed: an electronic signature must require some other authentication method
                if (!allowedElectronicTypes.Email)
                {
                    // An electronic signature that requires none of the other methods is an
                    // e-mail-only signature.
                    if (fa.AllowElectronicSignature == true && fa.RequireAuthenticatorAppToSignElectronically != true && fa.RequireSmsAuthenticationToSignElectronically != true
                        && fa.RequireWhatsappAuthenticationToSignElectronically != true && fa.RequireSelfieAuthenticationToSignElectronically != true && fa.RequireDatavalidAuthenticationToSignElectronically != true
                        && fa.RequirePixAuthenticationToSignElectronically != true && fa.RequireLivenessAuthenticationToSignElectronically != true && fa.RequireIdScanAuthenticationToSignElectronically != true)
                    {
                        business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.AllowElectronicSignature),
                            "E-mail electronic signature is not allowed for the selected signature type");
                    }
                }

                const string authNotAllowedMessage = "This electronic signature authentication method is not allowed for the selected signature type";

                // The authenticator-app requirement is governed by the Otp flag.
                if (!allowedElectronicTypes.Otp && fa.RequireAuthenticatorAppToSignElectronically == true)
                    business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.RequireAuthenticatorAppToSignElectronically), authNotAllowedMessage);

                if (!allowedElectronicTypes.SMS && fa.RequireSmsAuthenticationToSignElectronically == true)
                    business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.RequireSmsAuthenticationToSignElectronically), authNotAllowedMessage);

                if (!allowedElectronicTypes.Whatsapp && fa.RequireWhatsappAuthenticationToSignElectronically == true)
                    business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.RequireWhatsappAuthenticationToSignElectronically), authNotAllowedMessage);

                if (!allowedElectronicTypes.Selfie && fa.RequireSelfieAuthenticationToSignElectronically == true)
                    business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.RequireSelfieAuthenticationToSignElectronically), authNotAllowedMessage);

                if (!allowedElectronicTypes.Datavalid && fa.RequireDatavalidAuthenticationToSignElectronically == true)
                    business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.RequireDatavalidAuthenticationToSignElectronically), authNotAllowedMessage);

                if (!allowedElectronicTypes.Pix && fa.RequirePixAuthenticationToSignElectronically == true)
                    business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.RequirePixAuthenticationToSignElectronically), authNotAllowedMessage);

                if (!allowedElectronicTypes.Liveness && fa.RequireLivenessAuthenticationToSignElectronically == true)
                    business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.RequireLivenessAuthenticationToSignElectronically), authNotAllowedMessage);

                if (!allowedElectronicTypes.IdScan && fa.RequireIdScanAuthenticationToSignElectronically == true)
                    business.AddIndexedModelError(fieldPrefix, i, nameof(FlowActionCreateBaseModel.RequireIdScanAuthenticationToSignElectronically), authNotAllowedMessage);
            }
        }

        #endregion

        #region Shared Pre-Positioning Mark Validation

        /// <summary>
        /// Positioning mark types each flow action type accepts: signers and sign rules accept
        /// signature and rubric marks, while approvers and approver rules only accept rubrics.
        /// </summary>
        public static DocumentMarkType[] GetAcceptedPrePositioningMarkTypes(FlowActionType type)
        {
            // Any other flow action type throws NotSupportedException.
            switch (type)
            {
                case FlowActionType.Signer:
                case FlowActionType.SignRule:
                    return [DocumentMarkType.Signature, DocumentMarkType.Rubric];

                case FlowActionType.Approver:
                case FlowActionType.ApproverRule:
                    return [DocumentMarkType.Rubric];

                default:
                    throw new NotSupportedException($"Unsupported type: {type}");
            }
        }

        /// <summary>
        /// Every anchored mark of the action needs an anchor text and a type the action's type accepts.
        /// </summary>
        private void validateAnchoredMarks(string prefix, int actionIndex, FlowActionCreateModel action)
        {
            // An unsupported action type throws here, before any mark is checked.
            var acceptedTypes = GetAcceptedPrePositioningMarkTypes(action.Type);

            var modelPrefix = $"{prefix}[{actionIndex}].{nameof(FlowActionCreateBaseModel.AnchoredMarks)}";

            for (var markIndex = 0; markIndex < action.AnchoredMarks.Count; markIndex++)
            {
                var mark = action.AnchoredMarks[markIndex];

                // Both errors can be reported for the same mark.
                if (string.IsNullOrWhiteSpace(mark.AnchorText))
                {
                    business.AddIndexedModelError(modelPrefix, markIndex, nameof(AnchoredDocumentMarkModel.AnchorText), "The anchor text is required");
                }

                if (!acceptedTypes.Contains(mark.Type))
                {
                    business.AddIndexedModelError(
                        modelPrefix,
                        markIndex,
                        nameof(AnchoredDocumentMarkModel.Type),
                        $"Positioning marks of type {mark.Type} isn't supported on flow actions of type {action.Type}");
                }
            }
        }

        /// <summary>
        /// Each anchor text positions a single mark: a mark whose anchor overlaps one already used
        /// by an earlier mark of any flow action is reported.
        /// </summary>
        private void validateAnchorTextsAreNotShared<T>(string modelName, List<T> flowActions) where T: FlowActionCreateModel
        {
            var usedAnchors = new List<(int FlowActionIndex, int MarkIndex, PdfTextAnchor Anchor)>();

            for (var actionIndex = 0; actionIndex < flowActions.Count; actionIndex++)
            {
                // A null mark list counts as empty here. validateAnchoredMarks reads AnchoredMarks
                // without this guard.
                var marks = flowActions[actionIndex].AnchoredMarks ?? new List<AnchoredDocumentMarkModel>();

                for (var markIndex = 0; markIndex < marks.Count; markIndex++)
                {
                    var mark = marks[markIndex];

                    // Blank anchors are left to validateAnchoredMarks, which reports them; they
                    // can't overlap anything here.
                    if (string.IsNullOrWhiteSpace(mark.AnchorText))
                        continue;

                    // Case sensitivity is part of the anchor, so Overlaps sees it when comparing
                    // two marks.
                    var anchor = new PdfTextAnchor(mark.AnchorText, mark.CaseSensitive);

                    var overlapping = usedAnchors.FirstOrDefault(a => a.Anchor.Overlaps(anchor));

                    // The default tuple has a null Anchor, so a null Anchor means no overlap.
                    // FlowActionIndex can't serve as the test because 0 is a valid index.
                    if (overlapping.Anchor != null)
                    {
                        business.AddIndexedModelError(
                            $"{modelName}[{actionIndex}].{nameof(FlowActionCreateBaseModel.AnchoredMarks)}",
                            markIndex,
                            nameof(AnchoredDocumentMarkModel.AnchorText),
                            $"The anchor text {mark.AnchorText} is already used by {modelName}[{overlapping.FlowActionIndex}].{nameof(FlowActionCreateBaseModel.AnchoredMarks)}[{overlapping.MarkIndex}]; each anchor text positions a single mark");
                    }

                    // Added even when it overlaps, and FirstOrDefault returns the earliest entry.
                    // Three marks sharing one anchor give two errors, both pointing at the first
                    // mark.
                    usedAnchors.Add((actionIndex, markIndex, anchor));
                }
            }
        }

        #endregion
    }
}
