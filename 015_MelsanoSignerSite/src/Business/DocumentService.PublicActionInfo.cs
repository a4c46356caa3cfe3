/*
 * Builds the model for the public action page that a participant reaches through a ticket link.
 * GetPublicActionInfoModel branches on the kind of flow action to collect the participant's user
 * data and, if that participant still has to act, the pending action. Pausing the document then
 * withdraws the pending action. The method can also issue tickets for the same user's other
 * pending signatures and gathers organization and subscription settings. It passes all of this to
 * mc.ToInfoModel, then adjusts the resulting pending action for digital-only tickets, biometric
 * consent, centralized links and the clickwrap term.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Hangfire;
using Melsano.Amplia.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Commons.TrustArbitrator;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.PdfService.Api;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Clickwrap;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.QRCode;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using QRCoder;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    public async Task<PublicActionInfoModel> GetPublicActionInfoModel(FlowAction flowAction, Document doc,
        FlowActionDto.FlowActionTicketDto ticketData, string rawTicket = null, bool getPendingSignatureTickets = false,
        bool organizationGeneralSettingsResolved = false, OrganizationGeneralSettingsJson organizationGeneralSettings = null)
    {
        // The verification QR code is built only when the raw ticket is passed in; without it,
        // signatureQRCode also stays null in every branch.
        string? verificationQRCode = null;

        if (rawTicket != null)
            verificationQRCode =
                SignerQRCode.CreatePublicSignatureQRCodeV2(new Uri(generalConfig.Value.SiteUrl), doc.Key, rawTicket);

        Guid? userId = null;
        string? userIdentifier = null;
        List<Identifier> userIds = null;
        string? signatureQRCode = null;
        string? emailAddress = null;
        string? userName = null;
        string? userSocialName = null;
        FlowAction? pendingFlowAction = null;
        ActionStatus? actionStatus = null;
        User user = null;
        // identifiedUser is set in every branch and drives the identifier type. user is set only
        // for a pending signer or sign-rule member, and it later gates biometric consent and the
        // clickwrap term.
        User identifiedUser = null;

        // What the page shows of the participant the link opens (written from its callers).
        void FillUserDataWithCaName(User actionUser)
        {
            identifiedUser = actionUser;
            userName = actionUser.Name;
            userSocialName = actionUser.SocialName;
            userIdentifier = actionUser.Identifier;
            userIds = actionUser.Identifiers;
        }

        switch (flowAction)
        {
            case Entities.Signer signer:

                if (signer.Status == ActionStatus.Pending)
                {
                    pendingFlowAction = signer;
                    user = signer.User;
                    userId = signer.UserId;

                    FillUserDataWithCaName(signer.User);

                    // The email address is exposed for a signer only when email-token
                    // authentication is required to sign electronically.
                    if (signer.RequiredAuthenticationToSignElectronically!.Contains(AuthenticationTypes.EmailToken))
                        emailAddress = signer.User.EmailAddress;

                    signatureQRCode = verificationQRCode;
                }

                break;

            case Entities.Approver approver:

                if (approver.Status == ActionStatus.Pending)
                {
                    pendingFlowAction = approver;
                    userId = approver.UserId;

                    FillUserDataWithCaName(approver.User);
                    // Unlike signers, a pending approver's email address is exposed regardless of
                    // the authentication required.
                    emailAddress = approver.User.EmailAddress;
                }

                break;

            case SignRule signRule:

                // The ticket's RuleUserId picks which member of the rule this link belongs to, and
                // that member's data is shown even when the rule is no longer pending.
                var signRuleUser = flowActionService.GetSignRuleUser(signRule, ticketData.RuleUserId);

                userId = signRuleUser.UserId;
                FillUserDataWithCaName(signRuleUser.User);

                // The member is still due to act only while the rule is pending and they have
                // neither signed nor refused. If another member's action completed the rule,
                // nothing is pending here.
                if (signRule.Status == ActionStatus.Pending && signRuleUser.SignatureDate == null &&
                    signRuleUser.RefusalDate == null)
                {
                    pendingFlowAction = signRule;
                    user = signRuleUser.User;

                    if (signRule.RequiredAuthenticationToSignElectronically!.Contains(AuthenticationTypes.EmailToken))
                        emailAddress = signRuleUser.User.EmailAddress;

                    signatureQRCode = verificationQRCode;
                }

                if (signRule.Status == ActionStatus.Pending && (signRuleUser.SignatureDate != null ||
                                                                signRuleUser.RefusalDate != null))
                {
                    // The member has already acted while the rule is still pending, so their own
                    // outcome is reported; if both dates were set, the signature wins and the
                    // status is Completed.
                    var userActionStatus = signRuleUser.SignatureDate != null
                        ? ActionStatus.Completed
                        : ActionStatus.Refused;
                    actionStatus = userActionStatus;
                }

                break;

            case ApproverRule approverRule:

                var approverRuleUser = flowActionService.GetApproverRuleUser(approverRule, ticketData.RuleUserId);
                
                userId = approverRuleUser.UserId;
                FillUserDataWithCaName(approverRuleUser.User);
                
                if (approverRule.Status == ActionStatus.Pending)
                {
                    // Mirrors the sign-rule logic using flags instead of dates; when IsApproved is
                    // true the outcome is Completed even if IsRefused is also set.
                    if(!approverRuleUser.IsApproved  && !approverRuleUser.IsRefused)
                    {
                        pendingFlowAction = approverRule;

                        // An email address stored on the rule member is preferred over the linked
                        // user's own address.
                        emailAddress = approverRuleUser.EmailAddress ?? approverRuleUser.User.EmailAddress;
                    }
                    else
                    {
                        var userActionStatus = approverRuleUser.IsApproved
                            ? ActionStatus.Completed
                            : ActionStatus.Refused;
                        actionStatus = userActionStatus;
                    }
                }

                break;

            default:
                // Any flow action that is not one of the four handled kinds is rejected with an
                // API error.
                throw exception.Api(ErrorCodes.FlowActionInvalid);
        }

        // A paused document keeps the participant's identity on the page but offers nothing to act
        // on. Clearing user also skips the biometric-consent check and the term lookup below.
        if (doc.IsPaused)
        {
            pendingFlowAction = null;
            user = null;
            signatureQRCode = null;
        }

        List<DocumentFile>? documentFiles = null;

        // Envelope parts are loaded only for envelopes; for other documents documentFiles stays
        // null.
        if (doc.IsEnvelope)
            documentFiles = await documentFileRepository.SelectByDocumentIdAndTypeAsync(doc.Id,
                DocumentFileTypes.EnvelopePart);

        List<string?> pendingSignatureTickets = [];

        // Tickets for this user's other pending signatures are issued only when asked for, only
        // on unpaused documents, and never for approver links.
        if (flowAction is not (Entities.Approver or ApproverRule) && getPendingSignatureTickets &&
            !doc.IsPaused)
        {
            // The filter does not exclude the action this link opens, so it gets a ticket too if
            // it is still pending for this user.
            var actionUser = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);
            foreach (var pending in doc.FlowActions.Where(x => x.Status == ActionStatus.Pending &&
                         (x is Entities.Signer s && s.UserId == actionUser.Id ||
                          x is SignRule r && r.SignRuleUsers.Any(u => u.UserId == actionUser.Id && u.SignatureDate == null && u.RefusalDate == null))))
            {
                // For a sign rule, the ticket targets this user's rule user, who has neither
                // signed nor refused (the filter above ensures there is one).
                var userRuleId = pending is SignRule sR
                    ? sR.SignRuleUsers.First(s => s.UserId == actionUser.Id && s.SignatureDate == null && s.RefusalDate == null).Id
                    : (Guid?)null;

                
                // Each ticket is issued from the current ticket data and the same action user,
                // with the rule member's id only for sign rules.
                var ticket = await issueTicketForSameAuthTypeAsync(pending.Id, userRuleId, ticketData, actionUser);
                pendingSignatureTickets.Add(ticket);
            }
        }

        // This must stay after the ticket loop, which reads doc.FlowActions; it mutates the
        // document object itself, so callers holding doc also lose the list.
        if (appGeneralConfig.HideParticipantsListAndOrderOfActionsForNonManagers)
            doc.FlowActions = null;

        // Callers that have already loaded the organization settings set the flag so the lookup is
        // not repeated.
        if (!organizationGeneralSettingsResolved)
        {
            organizationGeneralSettings = await settingService.GetOrganizationGeneralSettingsAsync(doc.SubscriptionId);
        }

        var isHideDownloadOptionForPendingDocuments = subscriptionService
            .CheckHideDownloadOptionForPendingDocuments(organizationGeneralSettings);
        
        var isShowSignerIdentifier =
            await settingService.ResolveShowSignerIdentifierAsync(organizationGeneralSettings);
        
        var isSignerPositioningEnabled =
            subscriptionService.IsSignerPositioningEnabled(doc);
        
        var signerPositioningMode =
            await subscriptionService
                .GetAutomaticSignaturePositioningAsync(doc);
        
        // flowAction.Status is the action's overall status, while actionStatus carries a rule
        // member's own outcome and is null unless that member has already acted.
        var positioningInfo = mc.ToInfoModel(flowAction.Id,
            doc,
            pendingFlowAction, 
            ticketData.IsExpired,
            userIdentifier, 
            signatureQRCode, 
            flowAction.Status, 
            userId,
            emailAddress, 
            userName, 
            ticketData.AuthenticationType, 
            isHideDownloadOptionForPendingDocuments,
            isShowSignerIdentifier,
            isSignerPositioningEnabled,
            signerPositioningMode, 
            userIds, 
            documentFiles,
            pendingSignatureTickets,
            actionStatus,
            flowAction.GetIdentifierTypeForUser(identifiedUser));
        
        // Digital-only tickets keep the pending action but switch off electronic signing for it.
        if (ticketData.DigitalSignatureOnly == true)
        {
            positioningInfo.PendingFlowAction?.CanSignElectronically = false;
        }
        
        // Biometric consent is looked up only when Datavalid authentication is required to sign
        // electronically.
        if (positioningInfo.PendingFlowAction is { RequireDatavalidAuthenticationToSignElectronically: true })
        {
            positioningInfo.PendingFlowAction.RequireBiometricConsent =
                await biometricConsentService.IsRequiredForAsync(user);
        }
        
        // Links of centralized origin cannot refuse unless the organization settings allow refusal
        // from such links.
        if (ticketData.CentralizedOrigin is not null
            && positioningInfo.PendingFlowAction is not null
            && !settingService.ResolveCentralizedLinkAllowsRefusal(organizationGeneralSettings))
        {
            positioningInfo.PendingFlowAction.DisableRefusal = true;
        }
        
        positioningInfo.SocialName = userSocialName;
        positioningInfo.IsDocumentPaused = doc.IsPaused;
        // The clickwrap term is resolved only when user was set, meaning a pending signer or
        // sign-rule member on a document that is not paused.
        positioningInfo.Term = user is null
            ? null
            : await clickwrapConsentService.ResolveTermAsync(doc, user, true);

        return positioningInfo;
    }
}
