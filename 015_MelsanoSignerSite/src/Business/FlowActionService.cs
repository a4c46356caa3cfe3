/*
 * Applies participant edits to a document's flow actions: signers, approvers, and the signing and
 * approval rules that group several users. UpdateActionsAsync validates each edit against the
 * action's status and the pending step, then updates the shared fields. It branches on the
 * action's runtime type for contact data, operators, certificate requirements and rule membership.
 * New notifications and the set of operators to alert are collected across all edits and attached
 * to the document and the database context only at the end. The rectified participants are
 * returned to the caller, and nothing here calls SaveChanges.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public partial class FlowActionService
    {
        private readonly BusinessService business;
        private readonly ExceptionBuilder exception;
        private readonly AppDbContext dbContext;
        private readonly NotificationService notificationService;
        private readonly IFlowActionTicketProvider flowActionTicketProvider;
        private readonly MailFormatter mailFormatter;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly UserService userService;
        private readonly SubscriptionService subscriptionService;
        private readonly ReminderService reminderService;
        private readonly SettingService settingService;
        private readonly SecurityContextService securityContextService;
        private readonly DocumentUserService documentUserService;
        private readonly ITimeService timeService;
        private readonly IJobScheduler jobScheduler;
        private readonly BlobStorage blobStorage;
        private readonly DocumentRepository documentRepository;
        private readonly FlowActionRepository flowActionRepository;
        private readonly SignerRepository signerRepository;
        private readonly SignRuleRepository signRuleRepository;
        private readonly ApproverRepository approverRepository;
        private readonly ApproverRuleRepository approverRulesRepository;
        private readonly ObserverRepository observerRepository;
        private readonly UserRepository userRepository;
        private readonly DocumentMarkRepository documentMarkRepository;
        private readonly SecurityContextRepository securityContextRepository;
        private readonly IOptions<ElectronicSignatureConfig> electronicSignatureConfig;
        private readonly IOptions<IdentifierScopeConfig> identifierScopeConfig;
        private readonly IOptions<CentralizedLinkConfig> centralizedLinkConfig;
        private readonly IOptions<SignatureTypesConfig> signatureTypesConfig;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        /// <summary>
        /// Holds the unwrapped configuration value read once in the constructor, unlike the other
        /// option fields, which keep the IOptions wrapper.
        /// </summary>
        private readonly TelrivikConfig telrivikConfig;
        private readonly SocialNameFormatter socialNameFormatter;

        /// <summary>
        /// Replaces the flow action's pre-positioned marks with the given ones (a null list leaves
        /// them as they are); marks already placed by other means stay.
        /// </summary>
        public void UpdateFlowActionDocumentMarks(Document doc, FlowAction action, List<Api.DocumentMark.PrePositionedDocumentMarkModel>? prePositionedMarks)
        {
            // A null list means "no change", while an empty list still runs the removal below. For
            // example, an action with one placed mark and two pre-positioned marks keeps only the
            // placed mark when given an empty list.
            if (prePositionedMarks == null)
                return;

            // The mark collection may be unset, so it is created before it is filtered and
            // appended to.
            action.DocumentMarks ??= new();
            // ToList takes a snapshot before RemoveAll mutates the collection, so the context
            // receives the exact marks that are about to be dropped from the action.
            var previous = action.DocumentMarks.Where(m => m.IsPrePositioned).ToList();
            // Deleting through the context as well as dropping them from the navigation list makes
            // the old pre-positioned marks deleted rather than only detached from the action.
            dbContext.DocumentMarks.RemoveRange(previous);
            action.DocumentMarks.RemoveAll(m => m.IsPrePositioned);
            // The new marks are built for the document's id and appended after the old
            // pre-positioned ones are gone. With two old pre-positioned marks and three requested
            // ones, the action ends with three pre-positioned marks plus any placed ones.
            action.DocumentMarks.AddRange(documentMarkRepository.CreatePrePositioned(doc.Id, prePositionedMarks));
        }

        /// <summary>
        /// Stores every injected collaborator as given, except the Telrivik options, whose Value is
        /// read here once.
        /// </summary>
        public FlowActionService(
            BusinessService business,
            ExceptionBuilder exception,
            AppDbContext dbContext,
            NotificationService notificationService,
            IFlowActionTicketProvider flowActionTicketProvider,
            MailFormatter mailFormatter,
            IdentifierHandlerProvider identifierHandlerProvider,
            UserService userService,
            SubscriptionService subscriptionService,
            ReminderService reminderService,
            SettingService settingService,
            SecurityContextService securityContextService,
            DocumentUserService documentUserService,
            ITimeService timeService,
            IJobScheduler jobScheduler,
            BlobStorage blobStorage,
            DocumentRepository documentRepository,
            FlowActionRepository flowActionRepository,
            SignerRepository signerRepository,
            SignRuleRepository signRuleRepository,
            ApproverRepository approverRepository,
            ApproverRuleRepository approverRulesRepository,
            ObserverRepository observerRepository,
            UserRepository userRepository,
            DocumentMarkRepository documentMarkRepository,
            SecurityContextRepository securityContextRepository,
            IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
            IOptions<IdentifierScopeConfig> identifierScopeConfig,
            IOptions<CentralizedLinkConfig> centralizedLinkConfig,
            IOptions<SignatureTypesConfig> signatureTypesConfig,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IOptions<TelrivikConfig> telrivikConfig,
            SocialNameFormatter socialNameFormatter)
        {
            this.business = business;
            this.exception = exception;
            this.dbContext = dbContext;
            this.notificationService = notificationService;
            this.flowActionTicketProvider = flowActionTicketProvider;
            this.mailFormatter = mailFormatter;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.userService = userService;
            this.subscriptionService = subscriptionService;
            this.reminderService = reminderService;
            this.settingService = settingService;
            this.securityContextService = securityContextService;
            this.documentUserService = documentUserService;
            this.timeService = timeService;
            this.jobScheduler = jobScheduler;
            this.blobStorage = blobStorage;
            this.electronicSignatureConfig = electronicSignatureConfig;
            this.identifierScopeConfig = identifierScopeConfig;
            this.centralizedLinkConfig = centralizedLinkConfig;
            this.signatureTypesConfig = signatureTypesConfig;
            this.appGeneralConfig = appGeneralConfig;
            this.telrivikConfig = telrivikConfig.Value;
            this.socialNameFormatter = socialNameFormatter;
            this.documentRepository = documentRepository;
            this.flowActionRepository = flowActionRepository;
            this.signerRepository = signerRepository;
            this.signRuleRepository = signRuleRepository;
            this.approverRepository = approverRepository;
            this.approverRulesRepository = approverRulesRepository;
            this.observerRepository = observerRepository;
            this.userRepository = userRepository;
            this.documentMarkRepository = documentMarkRepository;
            this.securityContextRepository = securityContextRepository;
        }

        /// <summary>
        /// Each edit is matched to a flow action of the document by id, and any edit that fails
        /// validation throws. Actions already changed by earlier edits in the same call stay
        /// modified in memory. The returned list holds one entry per participant whose user data
        /// was rectified, in the order the edits were processed.
        /// </summary>
        public async Task<List<RectifiedParticipantModel>> UpdateActionsAsync(
            Document doc,
            int? pendingStep,
            List<FlowActionEditModel> editedFlowActions)
        {
            var rectifiedParticipants = new List<RectifiedParticipantModel>();
            // Notifications are gathered here instead of being added immediately, so they reach
            // the document and the context in one step after every edit has passed validation.
            var notifications = new List<Notification>();
            // The case-insensitive set collapses the same operator named in different casing by
            // several edits into one operator notification.
            var operatorsToNotify = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var edit in editedFlowActions)
            {
                // The id must belong to this document's flow actions; an unknown id throws
                // FlowActionNotFound with the requested id.
                var action = doc.FlowActions.FirstOrDefault(fa => fa.Id == edit.FlowActionId)
                                  ?? throw exception.Api(ErrorCodes.FlowActionNotFound, new
                                  {
                                      edit.FlowActionId
                                  });

                // Completed or refused actions are frozen; any edit aimed at them aborts the whole
                // call.
                if (action.Status is ActionStatus.Completed or ActionStatus.Refused)
                {
                    throw exception.Api(ErrorCodes.FlowActionCannotChangeCompletedStepParticipantData,
                        new { flowActionId = action.Id });
                }

                // When Telrivik is enabled, a background job is queued per edited action to cancel
                // its sessions. JobCancellationToken.Null is the Hangfire placeholder that the
                // worker replaces with a real token when the job runs.
                if (telrivikConfig.Enabled)
                {
                    jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j =>
                        j.RunForFlowActionAsync(doc.SubscriptionId, action.Id,
                            JobCancellationToken.Null));
                }
                // A null pending step counts as step 1. With pendingStep 3, an edit to step 2
                // throws; with no pending step, only steps below 1 are rejected.
                if (edit.Step < (pendingStep ?? 1))
                {
                    throw exception.Api(ErrorCodes.FlowActionCannotRemoveCompletedParticipant);
                }

                // Moving an action to another step resets its status to NotReady; keeping the same
                // step leaves the status untouched.
                if (action.Step != edit.Step)
                {
                    action.Step = edit.Step;
                    action.Status = ActionStatus.NotReady;
                }

                action.Title = edit.Title;
                action.NotificationLanguage = edit.NotificationLanguage;
                // Null optional values leave the stored setting unchanged. Contrast
                // AllowTelrivikSignature, where null becomes false.
                if (edit.SignatureInitialsMode.HasValue && action.SignatureInitialsMode != edit.SignatureInitialsMode.Value)
                    action.SignatureInitialsMode = edit.SignatureInitialsMode.Value;
                // A null DisableRefusal keeps the stored value, in the same way as the initials
                // mode above.
                if (edit.DisableRefusal.HasValue)
                    action.DisableRefusal = edit.DisableRefusal.Value;

                // Runs before the type switch, so every kind of action gets its pre-positioned
                // marks replaced when the edit carries a list.
                UpdateFlowActionDocumentMarks(doc, action, edit.PrePositionedMarks);

                // The individual authentication flags are folded into one list. Only the signer
                // and sign-rule branches store it; the approver branches ignore it.
                var editRequiredAuthentications = RequiredAuthenticationToSignElectronicallyUtil.ToList(
                    edit.AllowElectronicSignature,
                    edit.RequireSmsAuthenticationToSignElectronically,
                    edit.RequireAuthenticatorAppToSignElectronically,
                    edit.RequireSelfieAuthenticationToSignElectronically,
                    edit.RequireDatavalidAuthenticationToSignElectronically,
                    edit.RequirePixAuthenticationToSignElectronically,
                    edit.DisableEmailAuthenticationToSignElectronically,
                    edit.RequireWhatsappAuthenticationToSignElectronically,
                    edit.RequireLivenessAuthenticationToSignElectronically,
                    edit.RequireIdScanAuthenticationToSignElectronically);

                // Dispatches on the runtime type of the action; a type not matched here throws
                // NotSupportedException after the shared fields have already been changed.
                switch (action)
                {
                    case Entities.Signer signer:
                        {
                            // The effective address and phone are captured before rectification,
                            // so the comparisons below are against what the participant had before
                            // this edit.
                            var previousEmailAddress = signer.EmailAddress ?? signer.User.EmailAddress;
                            var previousPhoneNumber = signer.Phone ?? signer.User.Phone;
                            var previousRequiredCertificateTypeToSign = signer.RequiredCertificateType;

                            var user = signer.User;
                            // Any non-null rectification result is collected for the caller; the
                            // user is rectified before the per-action override is recomputed
                            // below.
                            var rectifiedParticipant = await userService.RectifyFlowActionEditAsync(user, edit);
                            if (rectifiedParticipant != null)
                            {
                                rectifiedParticipants.Add(rectifiedParticipant);
                            }

                            // A per-action address is stored only when it differs from the user's
                            // own address; otherwise it is cleared to null so the user's address
                            // applies. Example: with the user on address A and an edit to B, the
                            // override becomes B; a later edit back to A sets it to null.
                            if (previousEmailAddress != edit.ParticipantEmailAddress)
                            {
                                signer.EmailAddress = edit.ParticipantEmailAddress != signer.User.EmailAddress
                                    ? edit.ParticipantEmailAddress : null;
                                var notificationUser = new NotificationUserDto(signer);
                                // The changed address gets fresh pending-signature notifications,
                                // collected into the shared list rather than attached right away.
                                notifications.AddRange(await notificationService.CreatePendingSignatureNotificationsAsync(doc, signer.Id, notificationUser,
                                    notificationService.GetRecipientType(signer), notificationLanguage: notificationUser.NotificationLanguage));

                                // Restart reminders
                                await reminderService.ResetReminderAsync(signer.Id, doc.SubscriptionId);
                            }
                            // Phone changes follow the same override rule as the address, but send
                            // no notification and leave reminders alone.
                            if (previousPhoneNumber != edit.ParticipantPhoneNumber)
                            {
                                signer.Phone = edit.ParticipantPhoneNumber != signer.User.Phone
                                    ? edit.ParticipantPhoneNumber : null;
                            }

                            signer.RequiredAuthenticationToSignElectronically = editRequiredAuthentications;
                            // A null Telrivik flag disables it, so omitting the field in an edit
                            // turns Telrivik signing off.
                            signer.AllowTelrivikSignature = edit.AllowTelrivikSignature ?? false;

                            // An operator change on a pending signer queues that operator for
                            // notification at the end; a blank value clears the operator.
                            signer.OperatorEmail = updateOperator(signer.OperatorEmail, edit.OperatorEmail,
                                isPending: signer.Status == ActionStatus.Pending, operatorsToNotify);

                            signer.RequiredCertificateType = edit.RequiredCertificateTypeToSign;
                            // An explicit holder type wins. Otherwise RequireCompanyCertificate
                            // set to true maps to Company, and anything else gives null.
                            signer.RequiredCertificateHolderType = edit.RequiredCertificateHolderTypeToSign
                                ?? (edit.RequireCompanyCertificate == true ? CertificateHolderTypes.Company : null);
                            // The company identifier is normalized by the handler that matches the
                            // signer's own identifier type.
                            signer.RequiredCompanyIdentifier = identifierHandlerProvider
                                .GetHandlerOfType(signer.IdentifierType)
                                .NormalizeCompanyIdentifier(edit.RequiredCompanyIdentifier);

                            if (previousRequiredCertificateTypeToSign != edit.RequiredCertificateTypeToSign)
                            {
                                signer.RequiredCertificateType = edit.RequiredCertificateTypeToSign;
                            }

                            break;
                        }
                    // Approvers get the same address-override, rectification and operator handling
                    // as signers, with approval notifications instead of signature ones; phone,
                    // authentication and certificate settings are not touched.
                    case Approver approver:
                        {
                            var previousEmailAddress = approver.EmailAddress ?? approver.User.EmailAddress;

                            var user = approver.User;
                            var rectifiedParticipant = await userService.RectifyFlowActionEditAsync(user, edit);
                            if (rectifiedParticipant != null)
                            {
                                rectifiedParticipants.Add(rectifiedParticipant);
                            }

                            if (previousEmailAddress != edit.ParticipantEmailAddress)
                            {
                                approver.EmailAddress = edit.ParticipantEmailAddress != approver.User.EmailAddress
                                    ? edit.ParticipantEmailAddress : null;
                                var notificationUser = new NotificationUserDto(approver);
                                notifications.AddRange(await notificationService.CreatePendingApprovalNotificationsAsync(doc, notificationUser, approver.Id, notificationLanguage: notificationUser.NotificationLanguage));

                                // Restart reminders
                                await reminderService.ResetReminderAsync(approver.Id, doc.SubscriptionId);
                            }
                            approver.OperatorEmail = updateOperator(approver.OperatorEmail, edit.OperatorEmail,
                                isPending: approver.Status == ActionStatus.Pending, operatorsToNotify);
                            break;
                        }
                    // Rule edits run in a fixed order: removals, then additions, then per-member
                    // edits, then the minimum-members check. The check therefore sees the final
                    // membership: with two signatures required and three members, removing two and
                    // adding one passes, while removing two alone throws.
                    case SignRule signRule:
                        {
                            signRule.RuleName = edit.RuleName;

                            // Several members can change address in one edit; this flag makes the
                            // rule's reminder reset only on the first of them.
                            var signRuleReminderReset = false;
                            var signRuleUserEdits = edit.RuleUsers ?? new();
                            // Each removed user must be a current member who has neither signed
                            // nor refused; otherwise the whole call fails.
                            foreach (var userId in edit.DeletedRuleUserIds ?? new())
                            {
                                var ruleUserForRemove = signRule.SignRuleUsers.FirstOrDefault(sru => sru.UserId == userId);
                                exception.Assert(ruleUserForRemove != null, ErrorCodes.UserNotFound, new { userId });
                                exception.Assert(ruleUserForRemove.SignatureDate == null && ruleUserForRemove.RefusalDate == null,
                                    ErrorCodes.FlowActionCannotChangeCompletedStepParticipantData,
                                    new { flowActionId = ruleUserForRemove.Id });
                                signRuleRepository.RemoveUser(signRule, ruleUserForRemove);
                            }

                            // Each added participant is found or created in the document's
                            // subscription and rejected if already a member, which includes
                            // members added earlier in this same loop.
                            foreach (var newRuleUser in edit.AddedRuleUsers ?? new())
                            {
                                var addedUser = await userService.FindOrCreateParticipantAsync(newRuleUser, doc.Subscription, false, false, true);
                                exception.Assert(signRule.SignRuleUsers.All(sru => sru.UserId != addedUser.Id),
                                    ErrorCodes.Duplicated, new { flowActionId = addedUser.Id });
                                signRuleRepository.AddUser(signRule, addedUser, newRuleUser);
                            }

                            // A member edit names its member by user id.
                            SignRuleUser resolveRuleUser(SignRuleUserEditModel ruleUserEdit, Func<SignRuleUserEditModel, SignRuleUser> notFound)
                                => signRule.SignRuleUsers.FirstOrDefault(sru => sru.UserId == ruleUserEdit.UserId) ?? notFound(ruleUserEdit);

                            // Each member edit must name an existing member by user id; otherwise
                            // UserNotFound is thrown through the notFound callback.
                            foreach (var signRuleUserEdit in signRuleUserEdits)
                            {
                                var signRuleUser = resolveRuleUser(signRuleUserEdit,
                                    _ => throw exception.Api(ErrorCodes.UserNotFound));

                                // Members who have already signed or refused cannot have their
                                // contact or operator data changed.
                                exception.Assert(signRuleUser.SignatureDate == null && signRuleUser.RefusalDate == null,
                                    ErrorCodes.FlowActionCannotChangeCompletedStepParticipantData,
                                    new { flowActionId = signRuleUser.Id });

                                var previousRequiredCertificateTypeToSign = signRule.RequiredCertificateType;

                                var previousEmailAddress = signRuleUser.EmailAddress ?? signRuleUser.User.EmailAddress;
                                var previousPhoneNumber = signRuleUser.Phone ?? signRuleUser.User.Phone;

                                var user = signRuleUser.User;
                                // Rule members are rectified with the member-level edit model, not
                                // the action-level one used for signers and approvers.
                                var rectifiedParticipant = await userService.RectifySignRuleUserEditAsync(user, signRuleUserEdit);
                                if (rectifiedParticipant != null)
                                {
                                    rectifiedParticipants.Add(rectifiedParticipant);
                                }

                                // The same override-or-null rule as for signers applies to the
                                // member's address. The notification targets the rule's id and
                                // also carries the member's id so that it reaches that member.
                                if (previousEmailAddress != signRuleUserEdit.EmailAddress)
                                {
                                    signRuleUser.EmailAddress = signRuleUserEdit.EmailAddress != signRuleUser.User.EmailAddress
                                        ? signRuleUserEdit.EmailAddress : null;
                                    var notificationUser = new NotificationUserDto(signRuleUser);
                                    notifications.AddRange(await notificationService.CreatePendingSignatureNotificationsAsync(doc, signRule.Id, notificationUser,
                                        notificationService.GetRecipientType(signRule), signRuleUserId: signRuleUser.Id, notificationLanguage: notificationUser.NotificationLanguage));

                                    // Restart reminders (once)
                                    if (!signRuleReminderReset)
                                    {
                                        await reminderService.ResetReminderAsync(signRule.Id, doc.SubscriptionId);
                                        signRuleReminderReset = true;
                                    }
                                }
                                // Phone overrides for members follow the same rule as the address,
                                // without notification.
                                if (previousPhoneNumber != signRuleUserEdit.PhoneNumber)
                                {
                                    signRuleUser.Phone = signRuleUserEdit.PhoneNumber != signRuleUser.User.Phone
                                        ? signRuleUserEdit.PhoneNumber : null;
                                }

                                // Whether an operator change is notified depends on the rule's
                                // status, since members have no status of their own here.
                                signRuleUser.OperatorEmail = updateOperator(signRuleUser.OperatorEmail, signRuleUserEdit.OperatorEmail,
                                    isPending: signRule.Status == ActionStatus.Pending, operatorsToNotify);

                                if (previousRequiredCertificateTypeToSign != edit.RequiredCertificateTypeToSign)
                                {
                                    signRule.RequiredCertificateType = edit.RequiredCertificateTypeToSign;
                                }
                            }

                            // Keeps the rule satisfiable: the member count must not drop below the
                            // number of required signatures.
                            exception.Assert(signRule.SignRuleUsers.Count >= signRule.NumberRequiredSignatures,
                                ErrorCodes.CannotRemoveParticipantBecauseRuleRequiresMinimumNumberOfSigners,
                                new { signRule.NumberRequiredSignatures });

                            // Rule-level signing requirements are overwritten from the edit on
                            // every edit, even when no member changed.
                            signRule.RequiredAuthenticationToSignElectronically = editRequiredAuthentications;
                            signRule.RequiredCertificateType = edit.RequiredCertificateTypeToSign;
                            signRule.RequiredCertificateHolderType = edit.RequiredCertificateHolderTypeToSign
                                ?? (edit.RequireCompanyCertificate == true ? CertificateHolderTypes.Company : null);
                            // Unlike the signer branch, the company identifier is normalized by
                            // the handler returned without an identifier type.
                            signRule.RequiredCompanyIdentifier = identifierHandlerProvider.GetHandler()
                                .NormalizeCompanyIdentifier(edit.RequiredCompanyIdentifier);
                            // As for signers, a missing Telrivik flag becomes false.
                            signRule.AllowTelrivikSignature = edit.AllowTelrivikSignature ?? false;
                            break;
                        }
                    // Mirrors the sign-rule branch, but a member counts as finished when approved
                    // or refused instead of by dates, and the rule has no authentication or
                    // certificate settings to update.
                    case ApproverRule approverRule:
                        {
                            approverRule.RuleName = edit.RuleName;

                            var approverRuleReminderReset = false;
                            var approverRuleUserEdits = edit.RuleUsers ?? new();
                            // Removed members must exist and not have approved or refused.
                            foreach (var userId in edit.DeletedRuleUserIds ?? new())
                            {
                                var ruleUserForRemove = approverRule.ApproverRuleUsers.FirstOrDefault(aru => aru.UserId == userId);
                                exception.Assert(ruleUserForRemove != null, ErrorCodes.UserNotFound, new { userId });
                                exception.Assert(!ruleUserForRemove.IsApproved && !ruleUserForRemove.IsRefused,
                                    ErrorCodes.FlowActionCannotChangeCompletedStepParticipantData,
                                    new { flowActionId = ruleUserForRemove.Id });
                                approverRulesRepository.RemoveUser(approverRule, ruleUserForRemove);
                            }

                            foreach (var newRuleUser in edit.AddedRuleUsers ?? new())
                            {
                                // Added approvers are found or created in the subscription and
                                // must not already be members of this rule.
                                var addedUser = await userService.FindOrCreateParticipantAsync(newRuleUser, doc.Subscription, false, false, true);
                                exception.Assert(approverRule.ApproverRuleUsers.All(aru => aru.UserId != addedUser.Id),
                                    ErrorCodes.Duplicated, new { flowActionId = addedUser.Id });
                                approverRulesRepository.AddUser(approverRule, addedUser, newRuleUser);
                            }

                            ApproverRuleUser resolveRuleUser(SignRuleUserEditModel ruleUserEdit, Func<SignRuleUserEditModel, ApproverRuleUser> notFound)
                                => approverRule.ApproverRuleUsers.FirstOrDefault(aru => aru.UserId == ruleUserEdit.UserId) ?? notFound(ruleUserEdit);

                            // Member edits reuse the sign-rule member edit model and must name an
                            // existing member by user id.
                            foreach (var signRuleUserEdit in approverRuleUserEdits)
                            {
                                var approverRuleUser = resolveRuleUser(signRuleUserEdit,
                                    _ => throw exception.Api(ErrorCodes.UserNotFound));

                                exception.Assert(!approverRuleUser.IsApproved && !approverRuleUser.IsRefused,
                                         ErrorCodes.FlowActionCannotChangeCompletedStepParticipantData,
                                         new { flowActionId = approverRuleUser.Id });

                                var previousEmailAddress = approverRuleUser.EmailAddress ?? approverRuleUser.User.EmailAddress;

                                var user = approverRuleUser.User;
                                // Rectification for approval-rule members uses the same
                                // member-level method as sign-rule members.
                                var rectifiedParticipant = await userService.RectifySignRuleUserEditAsync(user, signRuleUserEdit);
                                if (rectifiedParticipant != null)
                                {
                                    rectifiedParticipants.Add(rectifiedParticipant);
                                }

                                // An address change stores an override only when it differs from
                                // the user's address, sends a pending-approval notification to the
                                // rule and member, and resets the rule's reminder at most once per
                                // call.
                                if (previousEmailAddress != signRuleUserEdit.EmailAddress)
                                {
                                    approverRuleUser.EmailAddress = signRuleUserEdit.EmailAddress != approverRuleUser.User.EmailAddress
                                        ? signRuleUserEdit.EmailAddress : null;
                                    var notificationUser = new NotificationUserDto(approverRuleUser);
                                    notifications.AddRange(
                                        await notificationService.CreatePendingApprovalNotificationsAsync(
                                            doc,
                                            notificationUser,
                                            approverRule.Id,
                                            approverRuleUserId: approverRuleUser.Id,
                                            notificationLanguage: notificationUser.NotificationLanguage));

                                    // Restart reminders (once)
                                    if (!approverRuleReminderReset)
                                    {
                                        await reminderService.ResetReminderAsync(approverRule.Id, doc.SubscriptionId);
                                        approverRuleReminderReset = true;
                                    }

                                }

                                // The operator is compared and normalized per member, and is
                                // notified only while the approval rule is pending.
                                approverRuleUser.OperatorEmail = updateOperator(approverRuleUser.OperatorEmail, signRuleUserEdit.OperatorEmail,
                                    isPending: approverRule.Status == ActionStatus.Pending, operatorsToNotify);
                            }

                            // The member count must still cover the number of required approvers
                            // once removals and additions are applied.
                            exception.Assert(approverRule.ApproverRuleUsers.Count >= approverRule.NumberRequiredApprovers,
                                ErrorCodes.CannotRemoveParticipantBecauseRuleRequiresMinimumNumberOfSigners,
                                new { NumberRequiredSignatures = approverRule.NumberRequiredApprovers });

                            break;
                        }
                    default:
                        throw new NotSupportedException($"Unsupported type: {action.GetType()}");
                }
                // Only edits that passed every check reach this stamp, so each updated action
                // records the time of this call.
                action.UpdateDate = timeService.GetDateNow();
            }

            // Notify operators
            if (!doc.DisableNotifications)
            {
                // Operator notifications are skipped entirely when the document disables
                // notifications. Otherwise each distinct operator gets one notification and one
                // event, however many actions named them.
                foreach (var operatorEmail in operatorsToNotify)
                {
                    notifications.Add(await notificationService.CreateCentralizedOperatorNotificationAsync(doc, operatorEmail));
                    business.AddEvent(EventTypes.OperatorNotificationCreated, doc, operatorEmail);
                }
            }

            // The collected notifications are added both to the document's collection and to the
            // context, so they are tracked as new rows along with the other changes.
            doc.Notifications.AddRange(notifications);
            dbContext.Notifications.AddRange(notifications);

            return rectifiedParticipants;
        }

        /// <summary>
        /// Returns the trimmed requested operator, or null when it is blank, so the caller always
        /// replaces the stored operator with this value. It also records the operator for
        /// notification when the conditions below hold.
        /// </summary>
        private static string? updateOperator(
            string? previousOperatorEmail,
            string? requestedOperatorEmail,
            bool isPending,
            HashSet<string> operatorsToNotify)
        {
            // Example: a requested value of spaces gives null and clears the operator; a requested
            // value with a trailing space is stored without it.
            string? normalized = string.IsNullOrWhiteSpace(requestedOperatorEmail)
                    ? null
                    : requestedOperatorEmail.Trim();

            // Only notify when these criterias are met:
            // 1. We're handling a Pending Flow Action.
            // 2. The requested operator is different than the previous one.
            if (isPending && normalized != null && !string.Equals(previousOperatorEmail, normalized, StringComparison.OrdinalIgnoreCase))
            {
                operatorsToNotify.Add(normalized);
            }

            return normalized;
        }
    }
}
