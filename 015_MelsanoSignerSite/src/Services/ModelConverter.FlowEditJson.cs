/*
 * Turns a recorded flow edit into JSON that pairs each changed field of a signing flow with its
 * earlier value, and maps download, access-validation, contact and notification-provider settings
 * to API models. The edit-details method splits a change into added, deleted and edited lists.
 * Each item in those lists goes through the flow-action or observer converter. That converter
 * picks a branch by runtime type and fills current values, plus Previous* values when an older
 * copy is given. Participant fields come from the user converter, which the rule-user list
 * converters also call after looking up each user's earlier copy in an optional map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Contracts;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Services;

public partial class ModelConverter : EngineModelConverter<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
    SubscriptionModel, UserModel,
    AuthorizationData, RootAuthorizationData,
    SubscriptionAccessModel, SubscriptionAccessDetailedModel,
    EventTypes, EntityTypes,
    Roles, RootRoles>
{
    /// <summary>
    /// Added and deleted items are converted with no earlier copy, so their Previous* fields stay
    /// null, apart from the notification language, which falls back to the configured default. In
    /// each list, actions come first and observers are concatenated after them.
    /// </summary>
    public DocumentEventFlowEditedDetailsJson ToJson(DocumentEventFlowEditedDetails details)
    {
        // The edited maps pair each current item (key) with its earlier copy (value); ToList turns
        // them into pairs so ConvertAll can pass both. The sign-rule-user edit map is handed to
        // every edited action so SignRule branches can show each rule user's earlier contact
        // values.
        return new DocumentEventFlowEditedDetailsJson
        {
            AddedActions = details.AddedActions.ConvertAll(e => ToJson(e))
                .Concat(details.AddedObservers.ConvertAll(e => ToJson(e)))
                .ToList(),
            DeletedActions = details.DeletedActions.ConvertAll(e => ToJson(e))
                .Concat(details.DeletedObservers.ConvertAll(e => ToJson(e)))
                .ToList(),
            EditedActions = details.EditedActions
                .ToList()
                .ConvertAll(kp => ToJson(kp.Key, kp.Value, details.EditedSignRuleUsers))
                .Concat(details.EditedObservers.ToList().ConvertAll(kp => ToJson(kp.Key, kp.Value)))
                .ToList(),
        };
    }

    /// <summary>
    /// The earlier copy is cast to the same subtype. When it is null or of another type, the cast
    /// gives null and the Previous* values become null. Two exceptions: the step is read from the
    /// uncast copy in every branch but SignRule, and the notification language falls back to the
    /// default. Any other FlowAction subtype throws NotSupportedException.
    /// </summary>
    public EditedFlowActionJson ToJson(FlowAction flowAction, FlowAction? previous = null,
        Dictionary<SignRuleUser, SignRuleUser>? editedSignRuleUsers = null,
        Dictionary<ApproverRuleUser, ApproverRuleUser>? editedApproverRuleUsers = null)
    {
        switch (flowAction)
        {
            // The earlier email and phone come from the earlier signer's override, falling back to
            // the linked user's current account value; with no earlier signer both stay null. The
            // user converter resolves current values the same way, so a signer without overrides
            // shows the account value on both sides.
            case Entities.Signer signer:
                var signerPrevious = previous as Entities.Signer;
                return new EditedFlowActionJson
                {
                    Type = EditedFlowActionType.Signer,
                    Step = flowAction.Step,
                    PreviousStep = previous?.Step,
                    EditedUser = ToJson(signer.User, signer.EmailAddress,
                        signerPrevious != null ? signerPrevious.EmailAddress ?? signer.User.EmailAddress : null,
                        signer.Phone, signerPrevious != null ? signerPrevious.Phone ?? signer.User.Phone : null),
                    Title = signer.Title,
                    PreviousTitle = signerPrevious?.Title,
                    AllowElectronicSignature = signer.AllowElectronicSignature,
                    PreviousAllowElectronicSignature = signerPrevious?.AllowElectronicSignature,
                    AllowTelrivikSignature = signer.AllowTelrivikSignature,
                    PreviousAllowTelrivikSignature = signerPrevious?.AllowTelrivikSignature,
                    OperatorEmail = signer.OperatorEmail,
                    PreviousOperatorEmail = signerPrevious?.OperatorEmail,
                    RequiredAuthenticationToSignElectronically = signer.RequiredAuthenticationToSignElectronically,
                    PreviousRequiredAuthenticationToSignElectronically = signerPrevious?.RequiredAuthenticationToSignElectronically,
                    SignatureInitialsMode = signer.SignatureInitialsMode,
                    PreviousSignatureInitialsMode = signerPrevious?.SignatureInitialsMode,
                    RequiredCertificateHolderType = signer.RequiredCertificateHolderType,
                    PreviousRequiredCertificateHolderType = signerPrevious?.RequiredCertificateHolderType,
                    RequiredCertificateType = signer.RequiredCertificateType,
                    PreviousRequiredCertificateType = signerPrevious?.RequiredCertificateType,
                    RequiredCompanyIdentifier = signer.RequiredCompanyIdentifier,
                    PreviousRequiredCompanyIdentifier = signerPrevious?.RequiredCompanyIdentifier,
                    NotificationLanguage = getNotificationLanguage(signer),
                    PreviousNotificationLanguage = getNotificationLanguage(signerPrevious),
                };
            // Approvers pass only the email pair, so Phone falls back to the account phone and
            // PreviousPhone stays null.
            case Approver approver:
                var approverPrevious = (previous as Approver);
                return new EditedFlowActionJson
                {
                    Type = EditedFlowActionType.Approver,
                    Step = flowAction.Step,
                    PreviousStep = previous?.Step,
                    EditedUser = ToJson(approver.User, approver.EmailAddress,
                        approverPrevious != null ? approverPrevious.EmailAddress ?? approver.User.EmailAddress : null),
                    Title = approver.Title,
                    PreviousTitle = approverPrevious?.Title,
                    OperatorEmail = approver.OperatorEmail,
                    PreviousOperatorEmail = approverPrevious?.OperatorEmail,
                    NotificationLanguage = getNotificationLanguage(approver),
                    PreviousNotificationLanguage = getNotificationLanguage(approverPrevious),
                };
            // An approver rule reuses the sign-rule fields of the JSON: its users go into
            // EditedSignRuleUsers and its approver count into NumberRequiredSignatures. Rule name
            // and count get no previous value.
            case ApproverRule approverRule:
                var approverRulePrevious = previous as ApproverRule;
                return new EditedFlowActionJson
                {
                    Type = EditedFlowActionType.ApproverRule,
                    Step = flowAction.Step,
                    PreviousStep = previous?.Step,
                    Title = approverRule.Title,
                    PreviousTitle = approverRulePrevious?.Title,
                    EditedSignRuleUsers = ToJson(approverRule.ApproverRuleUsers, editedApproverRuleUsers),
                    SignatureInitialsMode = approverRule.SignatureInitialsMode,
                    PreviousSignatureInitialsMode = approverRulePrevious?.SignatureInitialsMode,
                    RuleName = approverRule.RuleName,
                    NumberRequiredSignatures = approverRule.NumberRequiredApprovers,
                };
            // PreviousStep is set only when the earlier copy is also a SignRule, because it is
            // read from the cast copy here.
            case SignRule signRule:
                var signRulePrevious = previous as SignRule;
                return new EditedFlowActionJson
                {
                    Type = EditedFlowActionType.SignRule,
                    Step = flowAction.Step,
                    PreviousStep = signRulePrevious?.Step,
                    RuleName = signRule.RuleName,
                    NumberRequiredSignatures = signRule.NumberRequiredSignatures,
                    EditedSignRuleUsers = ToJson(signRule.SignRuleUsers, editedSignRuleUsers),
                    Title = signRule.Title,
                    PreviousTitle = signRulePrevious?.Title,
                    AllowElectronicSignature = signRule.AllowElectronicSignature,
                    PreviousAllowElectronicSignature = signRulePrevious?.AllowElectronicSignature,
                    AllowTelrivikSignature = signRule.AllowTelrivikSignature,
                    PreviousAllowTelrivikSignature = signRulePrevious?.AllowTelrivikSignature,
                    RequiredAuthenticationToSignElectronically = signRule.RequiredAuthenticationToSignElectronically,
                    PreviousRequiredAuthenticationToSignElectronically = signRulePrevious?.RequiredAuthenticationToSignElectronically,
                    SignatureInitialsMode = signRule.SignatureInitialsMode,
                    PreviousSignatureInitialsMode = signRulePrevious?.SignatureInitialsMode,
                    RequiredCertificateHolderType = signRule.RequiredCertificateHolderType,
                    PreviousRequiredCertificateHolderType = signRulePrevious?.RequiredCertificateHolderType,
                    RequiredCertificateType = signRule.RequiredCertificateType,
                    PreviousRequiredCertificateType = signRulePrevious?.RequiredCertificateType,
                    RequiredCompanyIdentifier = signRule.RequiredCompanyIdentifier,
                    PreviousRequiredCompanyIdentifier = signRulePrevious?.RequiredCompanyIdentifier,
                    NotificationLanguage = getNotificationLanguage(signRule),
                    PreviousNotificationLanguage = getNotificationLanguage(signRulePrevious),
                };
            default:
                throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
        }
    }

    /// <summary>
    /// Converts rule users in list order. A user found in the edit map gets earlier email and phone
    /// from the mapped copy, falling back to account values when that copy has no override. A user
    /// not found, or a null map, leaves every Previous* value null. Matching uses the dictionary's
    /// key equality for SignRuleUser.
    /// </summary>
    public List<EditedParticipantUserJson> ToJson(List<SignRuleUser> users,
        Dictionary<SignRuleUser, SignRuleUser>? editedSignRuleUsers = null)
    {
        return users.ConvertAll(sru =>
        {
            SignRuleUser? previousSignRuleUser = null;
            editedSignRuleUsers?.TryGetValue(sru, out previousSignRuleUser);

            var participant = ToJson(sru.User, sru.EmailAddress,
                previousSignRuleUser != null ? previousSignRuleUser.EmailAddress ?? sru.User.EmailAddress : null,
                sru.Phone, previousSignRuleUser != null ? previousSignRuleUser.Phone ?? sru.User.Phone : null);

            // Operator emails are set afterwards because the user converter has no parameters for
            // them.
            participant.OperatorEmail = sru.OperatorEmail;
            participant.PreviousOperatorEmail = previousSignRuleUser?.OperatorEmail;

            return participant;
        });
    }

    /// <summary>
    /// Same lookup as for sign-rule users, but only the email pair is passed, so Phone is the
    /// account phone and PreviousPhone stays null.
    /// </summary>
    public List<EditedParticipantUserJson> ToJson(List<ApproverRuleUser> users,
        Dictionary<ApproverRuleUser, ApproverRuleUser>? editedApproverRuleUsers = null)
    {
        return users.ConvertAll(aru =>
        {
            ApproverRuleUser? previousApproverRuleUser = null;
            editedApproverRuleUsers?.TryGetValue(aru, out previousApproverRuleUser);

            var participant = ToJson(aru.User, aru.EmailAddress,
                previousApproverRuleUser != null ? previousApproverRuleUser.EmailAddress ?? aru.User.EmailAddress : null);

            participant.OperatorEmail = aru.OperatorEmail;
            participant.PreviousOperatorEmail = previousApproverRuleUser?.OperatorEmail;

            return participant;
        });
    }

    /// <summary>
    /// Current email and phone use the override when given, otherwise the account value. The
    /// previous values are stored exactly as passed, so each caller chooses its own fallback.
    /// </summary>
    public EditedParticipantUserJson ToJson(User user, string? currentEmail = null, string? previousEmail = null,
        string? currentPhone = null, string? previousPhone = null)
    {
        return new EditedParticipantUserJson
        {
            Email = currentEmail ?? user.EmailAddress,
            Id = user.Id,
            Phone = currentPhone ?? user.Phone,
            PreviousEmail = previousEmail,
            Name = user.Name,
            Identifier = user.Identifier,
            PreviousPhone = previousPhone,
        };
    }

    /// <summary>
    /// Only Type and EditedUser are set; step and title stay unset. The earlier email is the
    /// earlier observer's override with no account fallback, so it is null when that override is
    /// null.
    /// </summary>
    public EditedFlowActionJson ToJson(Observer observer, Observer? previous = null)
    {
        return new EditedFlowActionJson
        {
            Type = EditedFlowActionType.Observer,
            EditedUser = ToJson(observer.User, observer.EmailAddress, previous?.EmailAddress),
        };
    }

    /// <summary>
    /// A null item skips the lookup and still yields the configured default from the fallback
    /// below.
    /// </summary>
    private NotificationLanguage? getNotificationLanguage(IUserNotifiable? notifiable, Guid? ruleUserId = null)
    {
        var notificationLanguage = notifiable?.GetNotificationLanguage(ruleUserId);

        return getNotificationLanguage(notificationLanguage);
    }

    /// <summary>
    /// A set language is returned as is. Otherwise generalConfig.DefaultCulture is parsed as a
    /// NotificationLanguage name, ignoring case, and a non-matching value yields null.
    /// Enum.TryParse also accepts digit strings, giving that underlying value even if no member has
    /// it.
    /// </summary>
    private NotificationLanguage? getNotificationLanguage(NotificationLanguage? notificationLanguage)
    {
        if (notificationLanguage is not null)
        {
            return notificationLanguage;
        }

        var parseResult = Enum.TryParse<NotificationLanguage>(generalConfig.DefaultCulture, true, out var parsed);

        return parseResult ? parsed : null;
    }

    public DocumentDownloadConfigModel ToModel(DocumentDownloadConfig config)
    {
        return new DocumentDownloadConfigModel
        {
            EnableSignatureMarksDownload = config.EnableSignatureMarksDownload,
            EnableSigningTagsDownload = config.EnableSigningTagsDownload,
            EnablePrinterFriendlyDownload = config.EnablePrinterFriendlyDownload,
            EnableRefusedDocumentDownload = config.EnableRefusedDocumentDownload,
        };
    }

    public DocumentAccessValidationConfigModel ToModel(DocumentAccessValidationConfig config)
    {
        return new DocumentAccessValidationConfigModel
        {
            Enabled = config.Enabled,
            RequireForEveryDocumentAccess = config.RequireForEveryDocumentAccess,
            DefaultValidationType = config.DefaultValidationType,
        };
    }

    public ContactModel ToModel(SubscriptionContact contact)
    {
        return new ContactModel
        {
            Id = contact.Id,
            Name = contact.Name,
            EmailAddress = contact.EmailAddress,
            Identifier = contact.Identifier,
            IdentifierType = contact.IdentifierType,
            IdentifierTypeCode = contact.IdentifierTypeCode,
            Description = contact.Description,
            Phone = contact.Phone,
        };
    }

    /// <summary>
    /// Stats and stored settings are looked up separately under the same channel-and-name key. With
    /// no stats, HasData is false and PerformanceScore is 0, the decimal default. With no stored
    /// entry in key, the provider is shown as enabled and Id and Order are left unset.
    /// </summary>
    public NotificationProviderEntryModel ToModel(NotificationChannel channel, string name,
        Dictionary<NotificationProviderKey, NotificationProviderEntry> key,
        Dictionary<NotificationProviderKey, decimal> statsMap)
    {
        var providerKey = new NotificationProviderKey(channel, name);

        var hasStats = statsMap.TryGetValue(providerKey, out var stat);

        return key.TryGetValue(providerKey, out var entry)
            ? new NotificationProviderEntryModel
            {
                Id = entry.Id,
                Channel = channel,
                ProviderName = name,
                Order = entry.Order,
                HasData = hasStats,
                PerformanceScore = stat,
                IsEnabled = entry.IsEnabled,
            }
            : new NotificationProviderEntryModel
            {
                Channel = channel,
                ProviderName = name,
                IsEnabled = true,
                HasData = hasStats,
                PerformanceScore = stat,
            };
    }
}
