using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Engine;


namespace Melsano.Signer.Site.Business;

using Signer = Melsano.Signer.Site.Entities.Signer;

public partial class FlowActionService
{
    /// <summary>
    /// Puts every participant of the document back to waiting, clears recorded signatures and
    /// refusals, then reopens the first step.
    /// </summary>
    public List<ParticipantNotificationConfigDto> RestartDocumentFlowActions(Document doc, bool disablePendingActionNotifications)
    {
        foreach (var fa in doc.FlowActions)
        {
            fa.Status = ActionStatus.Waiting;
            fa.RefusalReason = null;
            // Every action gets the same restart time, which later sets the newest-first order
            // used when removing signatures.
            fa.UpdateDate = DateTimeOffset.Now;

            switch (fa)
            {
                case Signer signer:
                    signer.ElectronicSignatureType = null;
                    signer.SignatureFieldName = null;
                    signer.SigningCertificateThumbprint = null;
                    break;

                case SignRule signRule:
                    foreach (var signRuleUser in signRule.SignRuleUsers)
                    {
                        signRuleUser.ElectronicSignatureType = null;
                        signRuleUser.SignatureFieldName = null;
                        signRuleUser.SigningCertificateThumbprint = null;
                        signRuleUser.SignatureDate = null;
                        signRuleUser.RefusalDate = null;
                        signRuleUser.RefusalReason = null;
                    }
                    break;

                // An approver has only the common fields reset above.
                case Approver approver:
                    break;

                case ApproverRule approverRule:
                    foreach (var approverRuleUser in approverRule.ApproverRuleUsers)
                    {
                        approverRuleUser.ApprovalDateUtc = null;
                        approverRuleUser.RefusalDate = null;
                        approverRuleUser.RefusalReason = null;
                    }
                    break;

                // Any new FlowAction subtype must be handled here. Actions earlier in the loop
                // have already been reset when this throws.
                default:
                    throw new NotSupportedException($"Unsupported type: {fa.GetType()}");
            }
        }

        // The flow resumes at the lowest step number, e.g. steps 2, 2 and 5 give step 2.
        var minStep = doc.FlowActions.Select(fa => fa.Step).Min();
        var notificationConfigs = SetStepPending(doc, minStep, disablePendingActionNotifications);
        documentUserService.ResetPending(doc);

        return notificationConfigs;
    }

    public async Task RemoveFlowActionsAndSignRuleUsersAsync(Document doc, RemoveParticipantSignatureRequest request,
        IEnumerable<FlowAction> flowActions)
    {
        var flowActionsToRemove = new List<FlowAction>();
        var signRuleUsersToRemove = new List<SignRuleUser>();

        // Newest first, so when RemoveAll is false only the most recently updated matching
        // participant loses its signature.
        foreach (var flowAction in flowActions.OrderByDescending(f => f.UpdateDate))
        {
            if (flowAction is Signer signer && MatchUserByInfo(signer, request))
            {
                flowActionsToRemove.Add(signer);
                if (request.RemoveAll) continue;
                break;
            }
            else if (flowAction is SignRule signRule)
            {
                // Only signed rule users can match; a member who has not signed is never removed
                // here. This query is deferred and runs again for the Count below.
                var signed = signRule.SignRuleUsers.Where(sru => sru.SignatureDate.HasValue);
                var user = signed.FirstOrDefault(sru => MatchUserByInfo(sru, request));
                if (user != null)
                {
                    // If the match is the rule's only signed member, the whole rule is removed
                    // rather than just that user.
                    if (signed.Count() == 1)
                        flowActionsToRemove.Add(flowAction);
                    else
                        signRuleUsersToRemove.Add(user);

                    if (!request.RemoveAll)
                        break;
                }
            }
        }

        // Nothing matched the request, so there is no signature to remove.
        if (!flowActionsToRemove.Any() && !signRuleUsersToRemove.Any())
        {
            throw exception.Api(ErrorCodes.DocumentIsNotPendingForAnyRemainingParticipant);
        }

        if (flowActionsToRemove.Any())
        {
            // Dependents are removed by id before the flow actions themselves are marked for
            // removal.
            await removeFlowActionDependentsAsync(doc, flowActionsToRemove.ConvertAll(fa => fa.Id));
            // RemoveRange only marks the entities as deleted; the caller has to save the context
            // for the removal to persist.
            dbContext.FlowActions.RemoveRange(flowActionsToRemove);
        }

        if (signRuleUsersToRemove.Any())
        {
            dbContext.SignRuleUsers.RemoveRange(signRuleUsersToRemove);
        }
    }

    /// <summary>
    /// Returns null for an empty id, a missing blob, or evidence data that holds nothing.
    /// </summary>
    public async Task<EvidenceUserDataDto?> GetEvidenceUserDataAsync(string? evidencesStorageId)
    {
        if (string.IsNullOrEmpty(evidencesStorageId))
        {
            return null;
        }

        using var stream = await blobStorage.OpenReadIfExistsAsync(BlobStorageFolders.SignatureEvidences, evidencesStorageId);
        if (stream == null)
        {
            return null;
        }

        var model = SignatureEvidencesModel.Deserialize(stream);
        if (!model.HasAny())
        {
            return null;
        }

        return new EvidenceUserDataDto(model);
    }

    public async Task<List<SignerDto>> ConvertSignersAsync(List<FlowAction> flowActions, ValidationResultsModel? validationResults = null)
    {
        var signers = new List<SignerDto>();
        foreach (var flowAction in flowActions)
        {
            switch(flowAction)
            {
                case Signer sig:
                    // Only signers that have signed are listed. Rule members below are filtered by
                    // their signature date instead.
                    if(sig.Status != ActionStatus.Completed) continue;
                    EvidenceUserDataDto? evidencesDataSig = await GetEvidenceUserDataAsync(sig.EvidencesStorageId);
                    // A signer's date comes from its last update, while a rule member's comes from
                    // its own signature date.
                    signers.Add(new SignerDto(sig, timeService.GetDate(sig.UpdateDate), true, null, sig.EvidencesStorageId, sig.EvidencesSha256, evidencesDataSig, validationResults));
                    break;
                case SignRule signRule:
                    var signRuleUsers = signRule.SignRuleUsers.FindAll(sru => sru.SignatureDate.HasValue);
                    foreach (var sru in signRuleUsers)
                    {
                        EvidenceUserDataDto? evidencesDataSru = await GetEvidenceUserDataAsync(sru.EvidencesStorageId);
                        signers.Add(new SignerDto(sru, timeService.GetDate(sru.SignatureDate), true, null, sru.EvidencesStorageId, sru.EvidencesSha256, evidencesDataSru, validationResults));
                    }
                    break;
            }
        }
        return signers;
    }

    /// <summary>
    /// The checks run in a fixed order, so a disabled site is reported before a disabled
    /// organization, expiry or pause.
    /// </summary>
    public async Task<ElectronicSignatureRequiredAuthenticationDto> ValidateBasicElectronicSignatureDataAsync(FlowAction flowAction, User user, Document doc)
    {
        if (!electronicSignatureConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.ElectronicSignatureNotEnabledOnSite);
        }
        bool allowOrg = await subscriptionService.IsOrganizationElectronicSignatureEnabledAsync(doc.SubscriptionId);
        if (!allowOrg)
        {
            throw exception.Api(ErrorCodes.ElectronicSignatureNotEnabled);
        }
        if (doc.IsExpired)
        {
            throw exception.Api(ErrorCodes.CannotOperateExpiredDocument);
        }
        if (doc.IsPaused)
        {
            throw exception.Api(ErrorCodes.CannotOperatePausedDocument);
        }

        // This runs before the pending check, so an unsupported participant type fails with
        // NotSupportedException rather than an API error.
        var requiredAuthentication = flowAction switch
        {
            Signer signer => new ElectronicSignatureRequiredAuthenticationDto {
                AllowElectronicSignature = signer.RequiredAuthenticationToSignElectronically.Any(),
                RequireEmail = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.EmailToken),
                RequireSms = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.SmsToken),
                RequireWhatsapp = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.WhatsappToken),
                RequireAuthenticatorApp = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.AuthenticatorApplication),
                RequireSelfie = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Selfie),
                RequireDatavalid = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Datavalid),
                RequirePix = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Pix),
                RequireLiveness = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Liveness),
                RequireIdScan = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.IdScan),
            },
            SignRule signRule => new ElectronicSignatureRequiredAuthenticationDto {
                AllowElectronicSignature = signRule.RequiredAuthenticationToSignElectronically.Any(),
                RequireEmail = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.EmailToken),
                RequireSms = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.SmsToken),
                RequireWhatsapp = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.WhatsappToken),
                RequireAuthenticatorApp = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.AuthenticatorApplication),
                RequireSelfie = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Selfie),
                RequireDatavalid = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Datavalid),
                RequirePix = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Pix),
                RequireLiveness = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.Liveness),
                RequireIdScan = signRule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.IdScan),
            },
            _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}"),
        };

        // The flow action must be pending for this user before its authentication requirements are
        // returned.
        ValidateIsPendingForUser(flowAction, user);

        if (!requiredAuthentication.AllowElectronicSignature)
        {
            throw exception.Api(ErrorCodes.ElectronicSignatureNotAllowedForUser);
        }

        return requiredAuthentication;
    }
}

/// <summary>
/// Step changes of a document's flow actions: opening a step, completing, refusing and removing
/// actions.
/// </summary>
public partial class FlowActionService
{
    /// <summary>
    /// Opens every unfinished action of the given step and returns one notification config per
    /// participant who now has to act (none when notifications are disabled).
    /// </summary>
    public List<ParticipantNotificationConfigDto> SetStepPending(Document doc, int step, bool disableNotifications = false)
    {
        var now = timeService.GetDateNow();
        var configs = new List<ParticipantNotificationConfigDto>();

        foreach (var fa in doc.FlowActions.Where(fa => fa.Step == step && fa.Status != ActionStatus.Completed && fa.Status != ActionStatus.Refused))
        {
            fa.Status = ActionStatus.Pending;
            fa.PendingDate = now;

            if (disableNotifications)
            {
                continue;
            }

            switch (fa)
            {
                case Signer signer:
                    configs.Add(new ParticipantNotificationConfigDto
                    {
                        User = new NotificationUserDto(signer),
                        Type = ParticipantNotificationType.FlowActionSigner,
                        FlowActionId = signer.Id,
                        RecipientType = notificationService.GetRecipientType(signer),
                    });
                    break;

                case Approver approver:
                    configs.Add(new ParticipantNotificationConfigDto
                    {
                        User = new NotificationUserDto(approver),
                        Type = ParticipantNotificationType.FlowActionApprover,
                        FlowActionId = approver.Id,
                        RecipientType = ParticipantRecipientType.None,
                    });
                    break;

                case SignRule signRule:
                    // Only members who have neither signed nor refused are notified.
                    foreach (var sru in signRule.SignRuleUsers.Where(sru => !sru.SignatureDate.HasValue && !sru.RefusalDate.HasValue))
                    {
                        configs.Add(new ParticipantNotificationConfigDto
                        {
                            User = new NotificationUserDto(sru),
                            Type = ParticipantNotificationType.FlowActionSigner,
                            FlowActionId = signRule.Id,
                            RuleUserId = sru.Id,
                            RecipientType = notificationService.GetRecipientType(signRule),
                        });
                    }
                    break;

                case ApproverRule approverRule:
                    foreach (var aru in approverRule.ApproverRuleUsers.Where(aru => !aru.IsApproved && !aru.IsRefused))
                    {
                        configs.Add(new ParticipantNotificationConfigDto
                        {
                            User = new NotificationUserDto(aru),
                            Type = ParticipantNotificationType.FlowActionApprover,
                            FlowActionId = approverRule.Id,
                            RuleUserId = aru.Id,
                            RecipientType = ParticipantRecipientType.None,
                        });
                    }
                    break;

                default:
                    throw new NotSupportedException($"Unsupported type: {fa.GetType()}");
            }
        }

        // The participants of the opened step now have a pending action on the document.
        documentUserService.ResetPending(doc);

        return configs;
    }

    /// <summary>
    /// Records the user's signature or approval on the action. A signer or approver completes the
    /// action; a rule completes once it holds the number of signatures or approvals it requires.
    /// Observers are told of the completed action unless notifications are disabled.
    /// </summary>
    public async Task CompleteAsync(Document doc, FlowAction flowAction, User user, bool disableNotifications = false)
    {
        var now = timeService.GetDateNow();
        bool completed;

        switch (flowAction)
        {
            case Signer:
            case Approver:
                completed = true;
                break;

            case SignRule signRule:
                signRule.SignRuleUsers.First(sru => sru.UserId == user.Id).SignatureDate = now;
                completed = signRule.SignRuleUsers.Count(sru => sru.SignatureDate.HasValue) >= signRule.NumberRequiredSignatures;
                break;

            case ApproverRule approverRule:
                approverRule.ApproverRuleUsers.First(aru => aru.UserId == user.Id).ApprovalDate = now;
                completed = approverRule.ApproverRuleUsers.Count(aru => aru.IsApproved) >= approverRule.NumberRequiredApprovers;
                break;

            default:
                throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
        }

        if (completed)
        {
            flowAction.Status = ActionStatus.Completed;
            await reminderService.RemoveRangeAsync([flowAction.Id]);
        }
        flowAction.UpdateDate = now;
        doc.UpdateDate = now;

        documentUserService.ResetPending(doc);

        if (!disableNotifications)
        {
            await notificationService.NotifyObserversCompletedActionAsync(doc, flowAction, user);
        }
    }

    /// <summary>
    /// Keeps the rule user's social name as it is when they act, so a later change of the user's
    /// name does not rewrite what they did.
    /// </summary>
    public void TakeNameSnapshot(ApproverRuleUser approverRuleUser)
        => socialNameFormatter.TakeSnapshot(approverRuleUser, approverRuleUser.User);

    /// <summary>
    /// Checks an identification document read by a bio session against the signer: the document
    /// must still be valid and carry the signer's CPF (or, when no CPF was read, the signer's
    /// name). Returns why it does not match, or null when it does.
    /// </summary>
    public string? TestIdOfDocScanResult(Melsano.TelreTo.Api.Bio.IdentificationDocuments.IdentificationDocumentData docScanResult, User user, Document doc, FlowAction? flowAction, ElectronicSignatureBatchDocument? elSigBatchDoc)
    {
        var fields = docScanResult.Fields;
        if (fields == null)
        {
            return "no fields were read from the identification document";
        }

        if (fields.DateOfExpiration.HasValue && fields.DateOfExpiration.Value < timeService.GetDateNow())
        {
            return "the identification document is expired";
        }

        if (!string.IsNullOrEmpty(fields.Cpf))
        {
            var userCpf = user.TryGetIdentifierOfType(IdentifierTypes.Cpf, out var cpf) ? cpf.Value : null;
            return userCpf != null && userCpf.RemovePunctuation() == fields.Cpf.RemovePunctuation()
                ? null
                : "the CPF of the identification document is not the signer's";
        }

        return !string.IsNullOrEmpty(fields.FullName) && string.Equals(fields.FullName.Trim(), user.Name?.Trim(), StringComparison.OrdinalIgnoreCase)
            ? null
            : "the name of the identification document is not the signer's";
    }

    /// <summary>
    /// Marks the action refused with the given reason.
    /// </summary>
    public void Refuse(FlowAction flowAction, string reason)
    {
        flowAction.Status = ActionStatus.Refused;
        flowAction.RefusalReason = reason;
        flowAction.UpdateDate = timeService.GetDateNow();
    }

    /// <summary>
    /// The document no longer waits on anyone (canceled, expired or refused): its open actions go
    /// back to waiting and their reminders are removed.
    /// </summary>
    public async Task ResetPendingActionsAsync(Document doc, CancellationToken ct = default)
    {
        var pendingActions = doc.FlowActions.FindAll(fa => fa.Status == ActionStatus.Pending);
        foreach (var fa in pendingActions)
        {
            fa.Status = ActionStatus.Waiting;
            fa.PendingDate = null;
        }

        await reminderService.RemoveRangeAsync(pendingActions.ConvertAll(fa => fa.Id), ct);
    }

    /// <summary>
    /// Removes the given actions of the document with what hangs on them. Ids that are not the
    /// document's actions are ignored; an empty or null list removes nothing.
    /// </summary>
    public async Task RemoveDocumentActionsAsync(Document doc, List<Guid> flowActionIds)
    {
        if (flowActionIds is null || flowActionIds.Count == 0)
        {
            return;
        }

        var flowActions = doc.FlowActions.FindAll(fa => flowActionIds.Contains(fa.Id));
        if (flowActions.Count == 0)
        {
            return;
        }

        await removeFlowActionDependentsAsync(doc, flowActions.ConvertAll(fa => fa.Id));
        doc.FlowActions.RemoveAll(fa => flowActions.Contains(fa));
        dbContext.FlowActions.RemoveRange(flowActions);
    }

    /// <summary>
    /// Removes the marks, reminders and XAdES options of the given actions (only marked for
    /// deletion: the caller saves).
    /// </summary>
    private async Task removeFlowActionDependentsAsync(Document doc, List<Guid> flowActionIds)
    {
        var marks = await dbContext.DocumentMarks.Where(m => m.FlowActionId != null && flowActionIds.Contains(m.FlowActionId.Value)).ToListAsync();
        doc.DocumentMarks?.RemoveAll(m => m.FlowActionId != null && flowActionIds.Contains(m.FlowActionId.Value));
        dbContext.DocumentMarks.RemoveRange(marks);

        await reminderService.RemoveRangeAsync(flowActionIds);

        var xadesOptions = await dbContext.XadesOptions.Where(x => flowActionIds.Contains(x.FlowActionId)).ToListAsync();
        dbContext.XadesOptions.RemoveRange(xadesOptions);
    }
}
