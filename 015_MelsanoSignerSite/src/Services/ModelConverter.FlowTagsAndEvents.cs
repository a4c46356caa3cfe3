/*
 * Maps site entities and request models into API models, JSON, data objects and DTOs: receipt
 * details with an optional billing taker, document flows, document batches, participant names of
 * flow actions, legal and signature-type settings, document tags, events and user updates. Most
 * methods are stateless projections of one object into another. The formatter socialNameFormatter
 * is the shared dependency that supplies creator social names and participant display names. The
 * billing receipt overload builds on the plain one and then adds the taker.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.DocumentFlows;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Receipts;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Payments;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using System.Globalization;

namespace Melsano.Signer.Site.Services
{
	public partial class ModelConverter : EngineModelConverter<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, SubscriptionModel, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, Roles, RootRoles>
	{

		public ReceiptDetailsModel ToDetailsModel(Receipt receipt)
		{
			var model = new ReceiptDetailsModel();

			// The summary fields shared with the list model are filled first; only the fields
			// specific to the details view are set after it.
			populateReceiptSummary(model, receipt);
			model.GatewayReceiptKey = receipt.GatewayReceiptKey;
			model.FlowMessage = receipt.FlowMessage;
			model.CancelDate = receipt.CancelDate;
			model.FetchDate = receipt.FetchDate;
			// The gross value is the charged value plus the billing credits consumed, and those
			// credits are reported as the discount. For example, Value 80 with 20 credits gives
			// GrossValue 100 and Discounts 20. Invoice must be loaded, or this line throws.
			model.GrossValue = receipt.Invoice!.Value + receipt.Invoice.UsedBillingCredits;
			model.Discounts = receipt.Invoice.UsedBillingCredits;

			return model;
		}

		public ReceiptDetailsModel ToDetailsModel(Receipt receipt, BillingInformationModel? billingInfo)
		{
			var model = this.ToDetailsModel(receipt);

			// Without billing information the model is returned with no Taker.
			if (billingInfo is not null)
			{
				// Name and Identifier come from Individual only when Type is Individual; any other
				// type reads them from Company. If that part is absent, they stay null.
				// MunicipalRegistration is always read from Company, whatever the type.
				model.Taker = new NfsePartyModel
				{
					Type = billingInfo.Type,
					Name = billingInfo.Type == BillingInformationTypes.Individual
						? billingInfo.Individual?.Name
						: billingInfo.Company?.Name,
					Identifier = billingInfo.Type == BillingInformationTypes.Individual
						? billingInfo.Individual?.Identifier
						: billingInfo.Company?.Identifier,
					MunicipalRegistration = billingInfo.Company?.MunicipalRegistration,
					Address = formatReceiptAddress(billingInfo),
				};
			}

			return model;
		}

		/// <summary>
		/// CreatedBy must be loaded with the flow, or building the creator throws.
		/// </summary>
		public DocumentFlowModel ToModel(Site.Entities.DocumentFlow flow) => new()
		{
			Id = flow.Id,
			Name = flow.Name,
			CreationDate = flow.CreationDate,
			UpdateDate = flow.UpdateDate,
			CreatedBy = new CreatorModel
			{
				Id = flow.CreatedBy!.Id,
				Name = flow.CreatedBy.Name,
				SocialName = this.socialNameFormatter.GetSocialName(flow.CreatedBy),
			}
		};

		/// <summary>
		/// Being generic lets a caller pass a derived batch model and get it back with its own
		/// type. It copies the counters, status and type onto that same instance and returns it.
		/// </summary>
		private T fillDocumentBatch<T>(Entities.DocumentBatch batch, T model) where T : DocumentBatchModel
		{
			model.Id = batch.Id;
			model.AgentId = batch.AgentId;
			model.CompletedCount = batch.CompletedCount;
			model.InitializedCount = batch.InitializedCount;
			model.TotalDocumentsCount = batch.TotalDocumentsCount;
			model.Status = batch.Status;
			model.Type = batch.Type;
			return model;
		}

		public FlowActionUserNamesModel ToFlowActionUserNamesModel(FlowAction flowAction)
		{
			FlowActionType type;
			List<string> names;

			// Single-user actions give a one-item name list. Rule actions give one name per rule
			// user, in list order, so a rule with no users yields an empty list. Any other
			// FlowAction subtype throws.
			if (flowAction is Entities.Signer signer) {
				type = FlowActionType.Signer;
				names = new() { this.socialNameFormatter.GetDisplayName(signer.User!) };
			} else if (flowAction is SignRule signRule) {
				type = FlowActionType.SignerRule;
				names = signRule.SignRuleUsers.ConvertAll(sru => this.socialNameFormatter.GetDisplayName(sru.User!));
			} else if (flowAction is Approver approver) {
				type = FlowActionType.Approver;
				names = new() { this.socialNameFormatter.GetDisplayName(approver.User!) };
			} else if (flowAction is ApproverRule approverRule) {
				type = FlowActionType.ApproverRule;
				names = approverRule.ApproverRuleUsers.ConvertAll(aru => this.socialNameFormatter.GetDisplayName(aru.User!));
			} else
				throw new Exception("Invalid flow action");

			return new FlowActionUserNamesModel()
			{
				Type = type,
				Names = names,
				DocumentId = flowAction.DocumentId
			};
		}

		public LegalConfigModel ToModel(LegalConfig config) => new()
		{
			EnablePages = config.EnablePages,
			EnableCookieConsent = config.EnableCookieConsent,
			ConsentVersion = config.ConsentVersion,
			TrackingExcludedPaths = config.TrackingExcludedPaths,
		};

		/// <summary>
		/// Simple.Authentication is converted through another ToModel overload of this class.
		/// </summary>
		public SignatureTypesConfigModel ToModel(SignatureTypesConfig config)
		{
			var model = new SignatureTypesConfigModel
			{
				Enabled = config.Enabled,
				DefaultType = config.DefaultType,
				Advanced = new AdvancedSignatureConfigModel
				{
					DisplaySecurityContextNames = config.Advanced.DisplaySecurityContextNames
				},
				Simple = new SimpleSignatureConfigModel
				{
					Disabled = config.Simple.Disabled,
					Authentication = this.ToModel(config.Simple.Authentication)
				}
			};

			return model;
        }

		public DocumentTagModel ToModel(DocumentTag tag) => new()
		{
			Id = tag.Id,
			Label = tag.Label,
			Value = tag.Value
		};

		public DocumentTagJson ToJson(DocumentTag tag) => new()
		{
			Id = tag.Id,
			Label = tag.Label,
			Value = tag.Value
		};

		/// <summary>
		/// Unlike the model and JSON forms, the data form carries no Id, only the label and value.
		/// </summary>
		public DocumentTagData ToData(DocumentTag tag) => new()
		{
			Label = tag.Label,
			Value = tag.Value
		};

		/// <summary>
		/// Create models are split by Type, and approver actions are left out. Both lists are built
		/// by FindAll, so they are empty rather than null when nothing matches.
		/// </summary>
		public (List<SignerDto>? Signers, List<SignRuleDto>? SignRules) ToSignersDto(
			List<FlowActionCreateModel> flowActions)
		{
			var signers = flowActions
				.FindAll(f => f.Type == FlowActionType.Signer)
				.ConvertAll(f => new SignerDto(f));

			var rules = flowActions
				.FindAll(f => f.Type == FlowActionType.SignerRule)
				.ConvertAll(f => new SignRuleDto(f));

			return (signers, rules);
		}

		public Signer.Api.EventModel ToModelEvent(Spa.Engine.Entities.Event<Subscription, Agent,
			SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles> e, string? userAgent = null)
		{
			// FillModel supplies the common event fields. The user agent is not read from the
			// event; the caller passes it, and it defaults to null.
			var fillModelResult = this.FillModel(e);

			return new Signer.Api.EventModel()
			{
				Id = fillModelResult.Id,
				SubscriptionId = fillModelResult.SubscriptionId,
				AgentId = fillModelResult.AgentId,
				Date = fillModelResult.Date,
				Type = fillModelResult.Type,
				EntityType = fillModelResult.EntityType,
				EntityId = fillModelResult.EntityId,
				Details = fillModelResult.Details,
				RemoteIPAddress = fillModelResult.RemoteIPAddress,
				RemotePort = fillModelResult.RemotePort,
				UserAgent = userAgent
			};
		}

		/// <summary>
		/// Name, email and identifier come from the request. Phone and Subject are kept from the
		/// stored user, because the request does not carry them.
		/// </summary>
		public UserData ToUserData(User user, UserUpdateRequest request)
		{
			var userData = new UserData
			{
				Name = request.Name,
				EmailAddress = request.Email,
				Identifier = request.Identifier,
				IdentifierType = request.IdentifierType,
				Phone = user.Phone,
				Subject = user.Subject,
			};

			return userData;
		}

		/// <summary>
		/// Only the four identity fields are copied; everything else on the request keeps its
		/// default.
		/// </summary>
		public UserUpdateRequest ToUserUpdate(ParticipantUserModel participantUserModel) => new()
		{
			Email = participantUserModel.Email,
			Identifier = participantUserModel.Identifier,
			IdentifierType = participantUserModel.IdentifierType,
			Name = participantUserModel.Name,
		};
	}
}
