/*
 * Handles the people behind a document's flow actions: single signers, single approvers, and sign
 * or approver rules that hold several rule users each. It checks whether an action is still open
 * for a given user and matches participants against an identifier or email. It also issues
 * ticketed public sign or approve URLs, resets a document's flow back to its lowest step, removes
 * given signatures, and builds signer DTOs with stored evidence. Most methods switch on the
 * FlowAction subtype, and several throw NotSupportedException for any other subtype.
 * GetPublicActionUrlAsync normalizes the request with ValidateNormalizeActionInfo before matching,
 * so the string overload of MatchUserByInfo compares normalized identifiers and a non-null email.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.TicketHandlers;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Extensions;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;

namespace Melsano.Signer.Site.Business
{
    using Signer = Melsano.Signer.Site.Entities.Signer;

    public partial class FlowActionService
    {
        /// <summary>
        /// Throws unless the user is the participant of this action and the action still awaits
        /// them. Signer and sign-rule failures use FlowActionIsNotPending, while approver and
        /// approver-rule failures use FlowActionApproverNotPending.
        /// </summary>
        public void ValidateIsPendingForUser(FlowAction flowAction, User user)
        {
            switch (flowAction)
            {
                case Signer signer:
                    if (user.Id != signer.UserId)
                        throw exception.Api(ErrorCodes.FlowActionSignerUserMismatch, new { UserId = user.Id });
                    if (signer.Status != ActionStatus.WaitingAction)
                        throw exception.Api(ErrorCodes.FlowActionIsNotPending);
                    break;
                case SignRule signRule:
                    // Only the first rule user with this UserId is checked, so a duplicate entry
                    // for the same user is never looked at.
                    var signRuleUser = signRule.SignRuleUsers.FirstOrDefault(sru => sru.UserId == user.Id);
                    if (signRuleUser == null)
                        throw exception.Api(ErrorCodes.FlowActionSignerUserMismatch, new { UserId = user.Id });
                    // The rule as a whole must be waiting, and this member must not have signed or
                    // refused yet; another member's signature does not block this user.
                    if (signRule.Status != ActionStatus.WaitingAction
                        || signRuleUser.SignatureDate != null
                        || signRuleUser.RefusalDate != null)
                        throw this.exception.Api(ErrorCodes.FlowActionIsNotPending);
                    break;
                case Approver approver:
                    if (user.Id != approver.UserId)
                        throw exception.Api(ErrorCodes.FlowActionSignerUserMismatch, new { UserId = user.Id });
                    if (approver.Status != ActionStatus.WaitingAction)
                        throw exception.Api(ErrorCodes.FlowActionApproverNotPending);
                    break;
                case ApproverRule approverRule:
                    // The null-coalescing throw gives the same mismatch error as the sign-rule
                    // branch when the user is not a member of the rule.
                    var approverRuleUser = approverRule.ApproverRuleUsers.FirstOrDefault(ruleUser => ruleUser.UserId == user.Id)
                                           ?? throw exception.Api(ErrorCodes.FlowActionSignerUserMismatch, new { UserId = user.Id });
                    if (approverRule.Status != ActionStatus.WaitingAction
                        || approverRuleUser.IsApproved
                        || approverRuleUser.IsRefused)
                        throw exception.Api(ErrorCodes.FlowActionApproverNotPending);

                    break;
                default:
                    throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
            }
        }

        public bool MatchUserByInfo(PKCertificate certificate, IActionInfo info)
        {
            var handler = identifierHandlerProvider.InferFromCertificate(certificate);
            var identifier = handler.GetIdentifierFromPkCertificate(certificate);

            if (!string.IsNullOrEmpty(info.Identifier))
                return info.Identifier == identifier;
            else
                return !string.IsNullOrEmpty(info.EmailAddress)
                    && info.EmailAddress.Equals(certificate.EmailAddress, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The user's default identifier may be null (through ?.). The email set on the action
        /// takes precedence over the user's account email.
        /// </summary>
        public bool MatchUserByInfo(Signer signer, IActionInfo info)
        {
            return MatchUserByInfo(signer.User.GetDefaultIdentifier()?.Value, signer.EmailAddress ?? signer.User.EmailAddress, info);
        }

        public bool MatchUserByInfo(Approver approver, IActionInfo info)
        {
            return MatchUserByInfo(approver.User.GetDefaultIdentifier()?.Value, approver.EmailAddress ?? approver.User.EmailAddress, info);
        }

        public bool MatchUserByInfo(SignRuleUser sru, IActionInfo info)
        {
            return MatchUserByInfo(sru.User.GetDefaultIdentifier()?.Value, sru.EmailAddress ?? sru.User.EmailAddress, info);
        }

        public bool MatchUserByInfo(ApproverRuleUser aru, IActionInfo info)
        {
            return MatchUserByInfo(aru.User.GetDefaultIdentifier()?.Value, aru.EmailAddress ?? aru.User.EmailAddress, info);
        }

        /// <summary>
        /// With an identifier in the info, the identifier must match, and the email must also match
        /// when one is given. Without one, a non-empty email must match. Both comparisons are
        /// ordinal and case-sensitive, unlike the certificate overload, so info email "A@x" does
        /// not match "a@x" here.
        /// </summary>
        public bool MatchUserByInfo(string identifier, string email, IActionInfo info)
        {
            if (!string.IsNullOrEmpty(info.Identifier))
                return string.IsNullOrEmpty(info.EmailAddress)
                    ? info.Identifier == identifier
                    : info.Identifier == identifier && info.EmailAddress == email;
            else
                return !string.IsNullOrEmpty(info.EmailAddress) && info.EmailAddress == email;
        }

        /// <summary>
        /// Mutates the info in place: a null email becomes empty, and the identifier is normalized
        /// by the handler that GetHandler returns with no arguments. An invalid identifier is
        /// recorded as a model error on business under the Identifier key before EnsureValidModel
        /// runs.
        /// </summary>
        public void ValidateNormalizeActionInfo(IActionInfo info)
        {
            info.EmailAddress ??= string.Empty;
            var handler = identifierHandlerProvider.GetHandler();

            info.Identifier = handler.NormalizeIdentifier(info.Identifier ?? string.Empty);

            if (!handler.IsValid(info.Identifier))
                business.AddModelError(nameof(info.Identifier), handler.Name + " is not valid");

            business.EnsureValidModel();
        }

        /// <summary>
        /// Returns the URL for the first waiting action, in FlowActions order, whose participant
        /// matches the request. It throws FlowActionPublicLinkIdentifierOrEmailNotMatch when none
        /// matches, which includes a FlowActionId that is not waiting.
        /// </summary>
        public async Task<string> GetPublicActionUrlAsync(Document doc, ActionUrlRequest request)
        {
            // Must run before matching, because the match compares the normalized identifier and
            // relies on the email no longer being null.
            this.ValidateNormalizeActionInfo(request);

            var application = business.ApplicationAgent();

            // The Where is deferred. The optional id filter below is composed onto it, and both
            // are evaluated only by the foreach.
            var actions = doc.FlowActions.Where(fa => fa.Status == ActionStatus.WaitingAction);

            if (request.FlowActionId != null)
                actions = actions.Where(fa => fa.Id == request.FlowActionId.Value);

            foreach (var flowAction in actions)
            {
                switch (flowAction)
                {
                    case Signer signer:
                        if (MatchUserByInfo(signer, request))
                        {
                            string ticket;
                            // RequireEmailAuthentication chooses a user ticket over an application
                            // ticket. Approver branches always issue application tickets
                            // regardless of this flag.
                            if (request.RequireEmailAuthentication)
                                ticket = await flowActionTicketProvider.IssueUserTicketAsync(signer.Id, application.Id);
                            else
                                ticket = await flowActionTicketProvider.IssueApplicationTicketAsync(signer.Id, application.Id);
                            return mailFormatter.GetPublicSignatureUri(doc.Key, ticket).AbsoluteUri;
                        }
                        continue;
                    case Approver approver:
                        if (MatchUserByInfo(approver, request))
                        {
                            var ticket = await flowActionTicketProvider.IssueApplicationTicketAsync(approver.Id, application.Id);
                            return mailFormatter.GetPublicApprovalUri(doc.Key, ticket).AbsoluteUri;
                        }
                        continue;
                    case SignRule signRule:
                        // Only rule users who have neither signed nor refused can receive a link.
                        // Their id is passed as the third argument so the ticket targets that
                        // member within the rule.
                        var pendingSignRuleUsers = signRule.SignRuleUsers.Where(sru => sru.SignatureDate == null && sru.RefusalDate == null);
                        foreach (var signRuleUser in pendingSignRuleUsers)
                            if (MatchUserByInfo(signRuleUser, request))
                            {
                                var ticket = request.RequireEmailAuthentication
                                    ? await flowActionTicketProvider.IssueUserTicketAsync(signRule.Id, application.Id, signRuleUser.Id)
                                    : await flowActionTicketProvider.IssueApplicationTicketAsync(signRule.Id, application.Id, signRuleUser.Id);
                                return mailFormatter.GetPublicSignatureUri(doc.Key, ticket).AbsoluteUri;
                            }
                        continue;
                    case ApproverRule approverRule:
                        // Same filtering as sign rules: rule users who already approved or refused
                        // are skipped.
                        var pendingApproverRuleUsers = approverRule.ApproverRuleUsers.Where(aru => !aru.IsApproved && !aru.IsRefused);
                        foreach (var approverRuleUser in pendingApproverRuleUsers)
                            if (MatchUserByInfo(approverRuleUser, request))
                            {
                                var ticket = await flowActionTicketProvider.IssueApplicationTicketAsync(approverRule.Id, application.Id, approverRuleUser.Id);
                                return mailFormatter.GetPublicApprovalUri(doc.Key, ticket).AbsoluteUri;
                            }
                        continue;
                    default:
                        throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
                }
            }

            throw exception.Api(ErrorCodes.FlowActionPublicLinkIdentifierOrEmailNotMatch, new { DocumentId = doc.Id, request.Identifier, request.EmailAddress });
        }

        public string GetEmbeddedActionUrl(string actionUrl)
        {
            return actionUrl.Replace("?", "-embedded?");
        }

        /// <summary>
        /// Returns every action to Created and clears refusal and signature data on signers and
        /// rule users. It then marks the lowest step pending and returns the notification
        /// configuration produced by SetStepPending.
        /// </summary>
        public List<ParticipantNotificationConfigDto> RestartDocumentFlowActions(Document doc, bool disablePendingActionNotifications)
        {
            foreach (var flowAction in doc.FlowActions)
            {
                flowAction.Status = ActionStatus.Created;
                flowAction.RefusalReason = null;
                // DateTimeOffset.Now carries the server's local offset.
                flowAction.UpdateDate = DateTimeOffset.Now;

                switch (flowAction)
                {
                    case Signer signer:
                        signer.ElectronicSignatureType = null;
                        signer.SignatureFieldName = null;
                        signer.SigningCertificateThumbprint = null;
                        break;
                    case Approver approver:
                        // Approvers need no reset beyond the common status, refusal and date
                        // fields set above.
                        break;
                    case SignRule signRule:
                        foreach (var ruleUser in signRule.SignRuleUsers)
                        {
                            ruleUser.ElectronicSignatureType = null;
                            ruleUser.SignatureFieldName = null;
                            ruleUser.SigningCertificateThumbprint = null;
                            ruleUser.SignatureDate = null;
                            ruleUser.RefusalDate = null;
                            ruleUser.RefusalReason = null;
                        }
                        break;
                    case ApproverRule approverRule:
                        foreach (var ruleUser in approverRule.ApproverRuleUsers)
                        {
                            // Approver rule users lose their approval date here, along with their
                            // refusal data.
                            ruleUser.ApprovalDateUtc = null;
                            ruleUser.RefusalDate = null;
                            ruleUser.RefusalReason = null;
                        }
                        break;
                    default:
                        throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
                }
            }

            // With actions at steps 1, 1 and 2, the minimum is 1, so both step-1 actions are
            // handed to SetStepPending and the step-2 action stays Created.
            var minStep = doc.FlowActions.Select(fa => fa.Step).Min();
            var participantSenderConfig = SetStepPending(doc, minStep, disablePendingActionNotifications);

            // Runs after the statuses are reset, so documentUserService sees the restarted flow.
            this.documentUserService.ResetPending(doc);

            return participantSenderConfig;
        }

        /// <summary>
        /// Walks the actions newest UpdateDate first and collects matching signatures to delete.
        /// Without RemoveAll, the first match ends the walk, so only the most recent matching
        /// signature is removed. With RemoveAll, every match is collected.
        /// </summary>
        public async Task RemoveFlowActionsAndSignRuleUsersAsync(Document doc, RemoveParticipantSignatureRequest request, IEnumerable<FlowAction> flowActions)
        {
            var flowActionsToRemove = new List<FlowAction>();
            var signRuleUsersToRemove = new List<SignRuleUser>();

            // A case that reaches "break" falls through to the break after the switch, which ends
            // the foreach. A case that uses "continue" moves on to the next action.
            foreach (var flowAction in flowActions.OrderByDescending(f => f.UpdateDate))
            {
                switch (flowAction)
                {
                    // Signers that do not match fail the when guard and fall to default, which
                    // skips them; approvers and approver rules are skipped the same way.
                    case Signer signer when MatchUserByInfo(signer, request):
                        flowActionsToRemove.Add(signer);
                        if (request.RemoveAll)
                            continue;
                        break;

                    case SignRule signRule:
                        // Deferred query: only rule users who have signed are candidates, and
                        // Count() below re-evaluates it.
                        var waitingforSignRuleWithSignatures = signRule.SignRuleUsers.Where(sru => sru.SignatureDate != null);
                        var sruToDelete = waitingforSignRuleWithSignatures.FirstOrDefault(sru => MatchUserByInfo(sru, request));

                        if (sruToDelete != null)
                        {
                            // If the matched user is the rule's only signed member, the whole rule
                            // is deleted. For example, with signed members A and B and a request
                            // matching A, only A's SignRuleUser row is deleted.
                            if (waitingforSignRuleWithSignatures.Count() == 1)
                                flowActionsToRemove.Add(flowAction);
                            else
                                signRuleUsersToRemove.Add(sruToDelete);
                            if (!request.RemoveAll)
                                break;
                        }

                        continue;

                    default:
                        continue;
                }

                break;
            }

            // Throws FlowActionNothingToRemove when no candidate matched.
            if (!flowActionsToRemove.Any() && !signRuleUsersToRemove.Any())
                throw exception.Api(ErrorCodes.FlowActionNothingToRemove);

            if (flowActionsToRemove.Any())
            {
                // Dependents of the selected actions are removed by id before the actions
                // themselves are removed from the context.
                await removeFlowActionDependentsAsync(
                    doc,
                    flowActionsToRemove.ConvertAll(fa => fa.Id));
                dbContext.FlowActions.RemoveRange(flowActionsToRemove);
            }

            if (signRuleUsersToRemove.Any())
                dbContext.SignRuleUsers.RemoveRange(signRuleUsersToRemove);
        }

        /// <summary>
        /// Returns null when there is no storage id, when the blob does not exist, or when the
        /// deserialized evidence holds no data. The using declaration disposes the stream when the
        /// method returns.
        /// </summary>
        public async Task<EvidenceUserDataDto> GetEvidenceUserDataAsync(string? evidencesStorageId)
        {
            if (string.IsNullOrEmpty(evidencesStorageId))
                return null;

            using var stream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.SignatureEvidences, evidencesStorageId);
            if (stream == null)
                return null;

            var model = SignatureEvidencesModel.Deserialize(stream);
            if (!model.HasAny())
                return null;

            return new EvidenceUserDataDto(model);
        }

        /// <summary>
        /// Lists only completed signatures: Signed signers and sign-rule users with a
        /// SignatureDate. Approvers, approver rules and unsigned signers are skipped, since this
        /// switch has no default case. Evidence is loaded from storage one signature at a time.
        /// </summary>
        public async Task<List<SignerDto>> ConvertSignersAsync(List<FlowAction> flowActions, ValidationResultsModel validationResults = null)
        {
            var signers = new List<SignerDto>();
            foreach (var flowAction in flowActions)
            {
                switch (flowAction)
                {
                    // A signer's date comes from UpdateDate, whereas a rule user's date below
                    // comes from its own SignatureDate.
                    case Signer sig when sig.Status == ActionStatus.Signed:
                        signers.Add(new SignerDto(
                            sig,
                            timeService.GetDate(sig.UpdateDate),
                            true,
                            null,
                            sig.EvidencesStorageId,
                            sig.EvidencesSha256,
                            await GetEvidenceUserDataAsync(sig.EvidencesStorageId),
                            validationResults));
                        break;

                    case SignRule signRule:
                        var signedSru = signRule.SignRuleUsers.FindAll(sru => sru.SignatureDate.HasValue);
                        foreach (var sru in signedSru)
                            signers.Add(new SignerDto(
                                sru,
                                timeService.GetDate(sru.SignatureDate),
                                true,
                                null,
                                sru.EvidencesStorageId,
                                sru.EvidencesSha256,
                                await GetEvidenceUserDataAsync(sru.EvidencesStorageId),
                                validationResults));
                        break;
                }
            }
            return signers;
        }

        /// <summary>
        /// Checks, in order, the global electronic-signature setting, the organization's
        /// subscription, and document expiry. It then builds the required-authentication flags from
        /// the action, confirms the action is pending for the user, and rejects the request when no
        /// authentication type is configured. Approvers and approver rules hit the
        /// NotSupportedException default.
        /// </summary>
        public async Task<ElectronicSignatureRequiredAuthenticationDto> ValidateBasicElectronicSignatureDataAsync(FlowAction flowAction, User user, Document doc)
        {
            if (!electronicSignatureConfig.Value.Enabled)
                throw exception.Api(ErrorCodes.ElectronicSignatureDisabled);

            var hasElectronicSignatureEnabled = await subscriptionService.IsOrganizationElectronicSignatureEnabledAsync(doc.SubscriptionId);

            if (!hasElectronicSignatureEnabled)
                throw exception.Api(ErrorCodes.AccessDeniedForPlan);

            if (doc.IsExpired)
                throw exception.Api(ErrorCodes.DocumentExpiredCannotSign);

            ElectronicSignatureRequiredAuthenticationDto electronicSignatureRequired;

            switch (flowAction)
            {
                case Signer signer:
                    electronicSignatureRequired = new ElectronicSignatureRequiredAuthenticationDto
                    {
                        AllowElectronicSignature = signer.RequiredAuthenticationToSignElectronically.Any(),
                        RequireEmail = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Email),
                        RequireSms = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.PhoneNumberThroughSms),
                        RequireWhatsapp = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.PhoneNumberThroughWhatsapp),
                        RequireAuthenticatorApp = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.AuthenticatorApp),
                        RequireSelfie = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.CompareSelfie),
                        RequireDatavalid = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.DataValid),
                        RequirePix = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Pix),
                        RequireLiveness = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Liveness),
                        RequireIdScan = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.IdScan),
                    };
                    break;

                case SignRule signRule:
                    electronicSignatureRequired = new ElectronicSignatureRequiredAuthenticationDto
                    {
                        AllowElectronicSignature = signRule.RequiredAuthenticationToSignElectronically.Any(),
                        RequireEmail = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Email),
                        RequireSms = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.PhoneNumberThroughSms),
                        RequireWhatsapp = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.PhoneNumberThroughWhatsapp),
                        RequireAuthenticatorApp = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.AuthenticatorApp),
                        RequireSelfie = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.CompareSelfie),
                        RequireDatavalid = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.DataValid),
                        RequirePix = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Pix),
                        RequireLiveness = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Liveness),
                        RequireIdScan = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.IdScan),
                    };
                    break;

                default:
                    throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
            }

            // The pending check runs before the permission check, so a user who is not the
            // participant gets a mismatch or not-pending error before ActionNotPermittedForUser.
            ValidateIsPendingForUser(flowAction, user);

            // An empty RequiredAuthenticationToSignElectronically list leaves
            // AllowElectronicSignature false, and that case ends here.
            if (!electronicSignatureRequired.AllowElectronicSignature)
                throw exception.Api(ErrorCodes.ActionNotPermittedForUser);

            return electronicSignatureRequired;

        }
    }
}
