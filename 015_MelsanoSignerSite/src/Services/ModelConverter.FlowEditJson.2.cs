/*
 * Converts flow-edit entities and settings into the JSON and API models the site returns.
 * ToJson(DocumentEventFlowEditedDetails) gathers added, deleted and edited actions and observers
 * into three lists. For each action it calls the per-action ToJson, which switches on the concrete
 * action type and pairs current values with previous ones. Rule-user lists look up each user's
 * prior state in the edited-user dictionaries. Notification languages fall back to
 * generalConfig.DefaultCulture. The remaining ToModel overloads copy fields one to one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Contracts;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Application = Melsano.Signer.Site.Entities.Application;
using ContactModel = Melsano.Signer.Api.Organizations.Contacts.ContactModel;

namespace Melsano.Signer.Site.Services;

public partial class ModelConverter : EngineModelConverter<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, SubscriptionModel, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, Roles, RootRoles>
{
	/// <summary>
	/// Convert a base FlowActionCreateModel to a model with the necessary informations
	/// </summary>
	/// <param name="baseModel">The base model to convert from</param>
	/// <param name="user">The user that will perform the action</param>
	/// <param name="ruleUsers">The users that will perform the action in case of a rule</param>
	/// <param name="performActionAfterCapture">If the document will have the action performed after be captured, used in templates</param>
	/// <returns>The complete FlowActionCreateModel</returns>
	public FlowActionCreateModel ToModel(FlowActionCreateBaseModel baseModel, ParticipantUserModel user, List<ParticipantUserModel> ruleUsers, bool performActionAfterCapture)
	{
		// TemplateStartingAction comes from the performActionAfterCapture flag rather than from
		// baseModel. The user and ruleUsers arguments are assigned exactly as given, and every
		// other field is copied from baseModel.
		return new()
		{
			Title = baseModel.Title,
			NotificationLanguage = baseModel.NotificationLanguage,
			TemplateStartingAction = performActionAfterCapture,
			RuleName = baseModel.RuleName,
			User = user,
			RuleUsers = ruleUsers,
			Step = baseModel.Step,
			Type = baseModel.Type,
			XadesOptions = baseModel.XadesOptions,
			AllowElectronicSignature = baseModel.AllowElectronicSignature,
			DisableEmailAuthenticationToSignElectronically = baseModel.DisableEmailAuthenticationToSignElectronically,
			NumberRequiredActions = baseModel.NumberRequiredActions,
			PrePositionedMarks = baseModel.PrePositionedMarks,
			RequireAuthenticatorAppToSignElectronically = baseModel.RequireAuthenticatorAppToSignElectronically,
			RequireCompanyCertificate = baseModel.RequireCompanyCertificate,
			RequireDatavalidAuthenticationToSignElectronically = baseModel.RequireDatavalidAuthenticationToSignElectronically,
			RequiredCertificateHolderTypeToSign = baseModel.RequiredCertificateHolderTypeToSign,
			RequiredCertificateTypeToSign = baseModel.RequiredCertificateTypeToSign,
			RequiredCompanyIdentifier = baseModel.RequiredCompanyIdentifier,
			RequirePixAuthenticationToSignElectronically = baseModel.RequirePixAuthenticationToSignElectronically,
			RequireIdScanAuthenticationToSignElectronically = baseModel.RequireIdScanAuthenticationToSignElectronically,
			RequireSelfieAuthenticationToSignElectronically = baseModel.RequireSelfieAuthenticationToSignElectronically,
			RequireSmsAuthenticationToSignElectronically = baseModel.RequireSmsAuthenticationToSignElectronically,
			RequireWhatsappAuthenticationToSignElectronically = baseModel.RequireWhatsappAuthenticationToSignElectronically,
			SignatureInitialsMode = baseModel.SignatureInitialsMode,
			AllowRuleFlowToContinueIfRefused = baseModel.AllowRuleFlowToContinueIfRefused,
		};
	}
	
	/// <summary>
	/// Convert a RecipientUserModel to a ParticipantUserModel
	/// </summary>
	/// <param name="user">The user to convert from</param>
	/// <returns>The converted ParticipantUserModel or null if the source is null</returns>
	public ParticipantUserModel ToModel(RecipientUserModel user)
	{
		// A null source gives a null result instead of throwing, so callers can pass optional
		// recipients straight through.
		return user == null ? null : new ParticipantUserModel
		{
			Id = user.Id,
			Name = user.Name,
			Email = user.Email,
			IdentifierType = user.IdentifierType,
			Identifier = user.Identifier,
			Identifiers = user.Identifiers,
			Phone = user.Phone,
		};
	}

	/// <summary>
	/// In each edited dictionary the key is the current entity and the value is its previous state,
	/// and they are passed to ToJson in that order. Added and deleted items have no previous state,
	/// so their Previous* fields come out null.
	/// </summary>
	public DocumentEventFlowEditedDetailsJson ToJson(DocumentEventFlowEditedDetails details)
	{
		var json = new DocumentEventFlowEditedDetailsJson
		{
			AddedActions = details.AddedActions.ConvertAll(e => ToJson(e)),
			DeletedActions = details.DeletedActions.ConvertAll(e => ToJson(e)),
			EditedActions = details.EditedActions.ToList().ConvertAll(kp => ToJson(kp.Key, kp.Value, details.EditedSignRuleUsers, details.EditedApproverRuleUsers)),
		};
		// ConvertAll returns new lists, so these AddRange calls leave the lists in details
		// unchanged. Observers are appended after the actions, so actions come first in each list
		// and the JSON has no separate observer lists.
		json.AddedActions.AddRange(details.AddedObservers.ConvertAll(e => ToJson(e)));
		json.DeletedActions.AddRange(details.DeletedObservers.ConvertAll(e => ToJson(e)));
		json.EditedActions.AddRange(details.EditedObservers.ToList().ConvertAll(kp => ToJson(kp.Key, kp.Value)));
		return json;
	}
	
	/// <summary>
	/// previous is null for added or deleted actions. It is also treated as absent when it is a
	/// different subtype, because each case uses an `as` cast. The two rule dictionaries are
	/// consulted only by the ApproverRule and SignRule cases.
	/// </summary>
	public EditedFlowActionJson ToJson(FlowAction flowAction, FlowAction previous = null, Dictionary<SignRuleUser, SignRuleUser> editedSignRuleUsers = null, Dictionary<ApproverRuleUser, ApproverRuleUser> editedApproverRuleUsers = null)
	{
		switch (flowAction)
		{
			case Entities.Signer signer:
			{
				// If previous is not a Signer, prevSigner is null and every Previous* field stays
				// null. If it is a Signer without its own EmailAddress or Phone, the previous
				// value falls back to the user's account value. That way a recorded previous state
				// always shows a contact.
				var prevSigner = previous as Entities.Signer;
				// getNotificationLanguage(null) still falls back to the default culture.
				// PreviousNotificationLanguage can therefore be set even when there is no previous
				// signer.
				return new EditedFlowActionJson
				{
					Type = EditedFlowActionType.Signer,
					Step = flowAction.Step,
					PreviousStep = previous?.Step,
					EditedUser = ToJson(signer.User, signer.EmailAddress, prevSigner != null ? (prevSigner.EmailAddress ?? signer.User.EmailAddress) : null, signer.Phone, prevSigner != null ? prevSigner.Phone ?? signer.User.Phone : null),
					Title = signer.Title,
					PreviousTitle = prevSigner?.Title,
					AllowElectronicSignature = signer.AllowElectronicSignature,
					PreviousAllowElectronicSignature = prevSigner?.AllowElectronicSignature,
					AllowTelrivikSignature = signer.AllowTelrivikSignature,
					PreviousAllowTelrivikSignature = prevSigner?.AllowTelrivikSignature,
					RequiredAuthenticationToSignElectronically = signer.RequiredAuthenticationToSignElectronically,
					PreviousRequiredAuthenticationToSignElectronically = prevSigner?.RequiredAuthenticationToSignElectronically,
					SignatureInitialsMode = signer.SignatureInitialsMode,
					PreviousSignatureInitialsMode = prevSigner?.SignatureInitialsMode,
					RequiredCertificateHolderType = signer.RequiredCertificateHolderType,
					PreviousRequiredCertificateHolderType = prevSigner?.RequiredCertificateHolderType,
					RequiredCompanyIdentifier = signer.RequiredCompanyIdentifier,
					PreviousRequiredCompanyIdentifier = prevSigner?.RequiredCompanyIdentifier,
					NotificationLanguage = getNotificationLanguage(signer),
					PreviousNotificationLanguage = getNotificationLanguage(prevSigner),
				};
			}
			
			case Approver approver:
			{
				// Approvers pass no phone. The phone then comes from the user's account, and
				// PreviousPhone is null.
				var prevApprover = previous as Approver;
				return new EditedFlowActionJson
				{
					Type = EditedFlowActionType.Approver,
					Step = flowAction.Step,
					PreviousStep = previous?.Step,
					EditedUser = ToJson(approver.User, approver.EmailAddress, prevApprover != null ? (prevApprover.EmailAddress ?? approver.User.EmailAddress) : null),
					Title = approver.Title,
					PreviousTitle = prevApprover?.Title,
					NotificationLanguage = getNotificationLanguage(approver),
					PreviousNotificationLanguage = getNotificationLanguage(prevApprover),
				};
			}
			
			case ApproverRule approverRule:
			{
				var prevApproverRule = previous as ApproverRule;
				// Approver rule users are written to the EditedSignRuleUsers field, and
				// NumberRequiredApprovers goes into NumberRequiredSignatures. RuleName and the
				// required count have no previous value, and no notification language is set here.
				return new EditedFlowActionJson
				{
					Type = EditedFlowActionType.ApproverRule,
					Step = flowAction.Step,
					PreviousStep = previous?.Step,
					Title = approverRule.Title,
					PreviousTitle = prevApproverRule?.Title,
					EditedSignRuleUsers = ToJson(approverRule.ApproverRuleUsers, editedApproverRuleUsers),
					SignatureInitialsMode = approverRule.SignatureInitialsMode,
					PreviousSignatureInitialsMode = prevApproverRule?.SignatureInitialsMode,
					RuleName = approverRule.RuleName,
					NumberRequiredSignatures = approverRule.NumberRequiredApprovers,
				};
			}
			
			case SignRule signRule:
			{
				// PreviousStep here is read from prevSignRule, not from previous. It is null
				// unless the previous action is also a SignRule.
				var prevSignRule = previous as SignRule;
				return new EditedFlowActionJson
				{
					Type = EditedFlowActionType.SignRule,
					Step = flowAction.Step,
					PreviousStep = prevSignRule?.Step,
					RuleName = signRule.RuleName,
					NumberRequiredSignatures = signRule.NumberRequiredSignatures,
					EditedSignRuleUsers = ToJson(signRule.SignRuleUsers, editedSignRuleUsers),
					Title = signRule.Title,
					PreviousTitle = prevSignRule?.Title,
					AllowElectronicSignature = signRule.AllowElectronicSignature,
					PreviousAllowElectronicSignature = prevSignRule?.AllowElectronicSignature,
					AllowTelrivikSignature = signRule.AllowTelrivikSignature,
					PreviousAllowTelrivikSignature = prevSignRule?.AllowTelrivikSignature,
					RequiredAuthenticationToSignElectronically = signRule.RequiredAuthenticationToSignElectronically,
					PreviousRequiredAuthenticationToSignElectronically = prevSignRule?.RequiredAuthenticationToSignElectronically,
					SignatureInitialsMode = signRule.SignatureInitialsMode,
					PreviousSignatureInitialsMode = prevSignRule?.SignatureInitialsMode,
					RequiredCertificateHolderType = signRule.RequiredCertificateHolderType,
					PreviousRequiredCertificateHolderType = prevSignRule?.RequiredCertificateHolderType,
					RequiredCompanyIdentifier = signRule.RequiredCompanyIdentifier,
					PreviousRequiredCompanyIdentifier = prevSignRule?.RequiredCompanyIdentifier,
					NotificationLanguage = getNotificationLanguage(signRule),
					PreviousNotificationLanguage = getNotificationLanguage(prevSignRule),
				};
			}
			
			default:
				// Only Signer, Approver, ApproverRule and SignRule are handled. Any other
				// FlowAction subtype throws NotSupportedException.
				throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
		}
	}

	
	/// <summary>
	/// The current SignRuleUser is the dictionary key. TryGetValue leaves editedSru null when there
	/// is no entry, and the ?. skips the lookup when the dictionary is null. In both cases
	/// PreviousEmail and PreviousPhone stay null, so only users with a recorded edit get previous
	/// values.
	/// </summary>
	public List<EditedParticipantUserJson> ToJson(List<SignRuleUser> users, Dictionary<SignRuleUser, SignRuleUser> editedSignRuleUsers = null)
	{
		return users.ConvertAll(sru =>
		{
			SignRuleUser editedSru = null;
			editedSignRuleUsers?.TryGetValue(sru, out editedSru);
			return ToJson(sru.User, sru.EmailAddress, editedSru != null ? (editedSru.EmailAddress ?? sru.User.EmailAddress) : null, sru.Phone, editedSru != null ? (editedSru.Phone ?? sru.User.Phone) : null);
		});
	}
	
	/// <summary>
	/// Works the same way as the SignRuleUser overload, but no phone is passed, so PreviousPhone is
	/// always null for approver rule users.
	/// </summary>
	public List<EditedParticipantUserJson> ToJson(List<ApproverRuleUser> users, Dictionary<ApproverRuleUser, ApproverRuleUser> editedApproverRuleUsers = null)
	{
		return users.ConvertAll(aru =>
		{
			ApproverRuleUser editedAru = null;
			editedApproverRuleUsers?.TryGetValue(aru, out editedAru);
			return ToJson(aru.User, aru.EmailAddress, editedAru != null ? (editedAru.EmailAddress ?? aru.User.EmailAddress) : null);
		});
	}
	
	/// <summary>
	/// A non-null currentEmail or currentPhone overrides the user's account value. The previous
	/// values are passed through as given, and null means no earlier value was recorded.
	/// </summary>
	public EditedParticipantUserJson ToJson(User user, string currentEmail = null, string previousEmail = null, string currentPhone = null, string previousPhone = null)
	{
		return new EditedParticipantUserJson
		{
			Email = currentEmail != null ? currentEmail : user.EmailAddress,
			Id = user.Id,
			Phone = currentPhone != null ? currentPhone : user.Phone,
			PreviousEmail = previousEmail,
			Name = user.Name,
			Identifier = user.Identifier,
			PreviousPhone = previousPhone
		};
	}

	/// <summary>
	/// Observers carry no step or title. Unlike the other cases, the previous email is the
	/// observer's raw EmailAddress with no fallback to the user's address.
	/// </summary>
	public EditedFlowActionJson ToJson(Observer observer, Observer previous = null)
	{
		return new EditedFlowActionJson
		{
			Type = EditedFlowActionType.Observer,
			EditedUser = ToJson(observer.User, observer.EmailAddress, previous?.EmailAddress)
		};
	}

	/// <summary>
	/// Every call in this file omits ruleUserId. A null notifiable yields a null language before
	/// the default-culture fallback is applied.
	/// </summary>
	private NotificationLanguage? getNotificationLanguage(IUserNotifiable notifiable, Guid? ruleUserId = null) => getNotificationLanguage(notifiable?.GetNotificationLanguage(ruleUserId));

	private NotificationLanguage? getNotificationLanguage(NotificationLanguage? notificationLanguage)
	{
		// The fallback parses DefaultCulture case-insensitively as a NotificationLanguage name. If
		// parsing fails the result is null, so a culture string that matches no enum member gives
		// no language.
		return notificationLanguage != null ? notificationLanguage 
			: Enum.TryParse<NotificationLanguage>(generalConfig.DefaultCulture, true, out var notifLang) ? notifLang 
			: null;
	}
	
	/// <summary>
	/// Copies the four download flags one to one.
	/// </summary>
	public DocumentDownloadConfigModel ToModel(DocumentDownloadConfig config)
	{
		return new DocumentDownloadConfigModel
		{
			EnableSignatureMarksDownload = config.EnableSignatureMarksDownload,
			EnableSigningTagsDownload = config.EnableSigningTagsDownload,
			EnablePrinterFriendlyDownload = config.EnablePrinterFriendlyDownload,
			EnableRefusedDocumentDownload = config.EnableRefusedDocumentDownload
		};
	}
	
	/// <summary>
	/// Copies the access validation settings field by field.
	/// </summary>
	public DocumentAccessValidationConfigModel ToModel(DocumentAccessValidationConfig config)
	{
		return new DocumentAccessValidationConfigModel
		{
			Enabled = config.Enabled,
			RequireForEveryDocumentAccess = config.RequireForEveryDocumentAccess,
			DefaultValidationType = config.DefaultValidationType,
		};
	}
	
	/// <summary>
	/// Copies the subscription contact into the API contact model, including its identifier type
	/// and code.
	/// </summary>
	public ContactModel ToModel(SubscriptionContact contact)
	{
		return new ContactModel()
		{
			Id = contact.Id,
			Name = contact.Name,
			EmailAddress = contact.EmailAddress,
			Identifier = contact.Identifier,
			IdentifierType = contact.IdentifierType,
			IdentifierTypeCode = contact.IdentifierTypeCode,
			Description = contact.Description,
			Phone = contact.Phone
		};
	}

	/// <summary>
	/// The key dictionary holds stored provider entries and statsMap holds performance scores, both
	/// indexed by channel and provider name.
	/// </summary>
	public NotificationProviderEntryModel ToModel(NotificationChannel channel, string name, Dictionary<NotificationProviderKey, NotificationProviderEntry> key, Dictionary<NotificationProviderKey, decimal> statsMap)
	{
		var k = new NotificationProviderKey(channel, name);
		// When the provider has no stats, performanceScore is the default 0. HasData is what tells
		// a real zero score apart from missing data.
		var hasData = statsMap.TryGetValue(k, out var performanceScore);
		if (!key.TryGetValue(k, out var entry))
		{
			// A provider with no stored entry is shown as enabled, with no Id or Order, so
			// providers never configured still appear as active.
			return new NotificationProviderEntryModel
			{
				Channel = channel,
				ProviderName = name,
				IsEnabled = true,
				HasData = hasData,
				PerformanceScore = performanceScore,
			};
		}

		return new NotificationProviderEntryModel
		{
			Id = entry.Id,
			Channel = channel,
			ProviderName = name,
			Order = entry.Order,
			HasData = hasData,
			PerformanceScore = performanceScore,
			IsEnabled = entry.IsEnabled,
		};
	}
}
