using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Cadastre;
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
using Melsano.Signer.Site.Classes.Json.Cadastre;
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
		/// <summary>
		/// A null selected id never equals a card id, so no card is marked selected.
		/// </summary>
		public CreditcardModel ToModel(Creditcard creditcard, Guid? selectedCreditcardId)
			=> this.ToModel(creditcard, creditcard.Id == selectedCreditcardId);

		public CreditcardModel ToModel(Creditcard creditcard, bool isSelected)
			=> new CreditcardModel
			{
				Id = creditcard.Id,
				Brand = creditcard.Brand,
				Description = creditcard.Description,
				DisplayNumber = creditcard.DisplayNumber,
				HolderName = creditcard.HolderName,
				Month = creditcard.Month,
				Year = creditcard.Year,
				IsSelected = isSelected,
			};

		public InvoicePixModel ToModel(GatewayInvoice gatewayInvoice, string ticket) => new()
		{
			Text = gatewayInvoice.PixText,
			QrCodeTicket = new TicketModel { Location = ticket },
		};

		/// <summary>
		/// Unlike the summary, this needs no Invoice loaded with the receipt.
		/// </summary>
		public ReceiptModel ToModel(Receipt receipt)
			=> new()
			{
				Id = receipt.Id,
				Type = receipt.Type!,
				Status = receipt.ReceiptStatus,
				PendingAction = receipt.PendingAction,
				HasPdf = !string.IsNullOrEmpty(receipt.PdfStorageId),
				HasXml = !string.IsNullOrEmpty(receipt.XmlStorageId),
				CreationDate = receipt.CreationDate,
			};

		public ReceiptSummaryModel ToSummaryModel(Receipt receipt)
		{
			var model = new ReceiptSummaryModel();
			populateReceiptSummary(model, receipt);
			return model;
		}

		public FolderDetailsModel ToDetailsModel(Folder folder) => new()
		{
			Id = folder.Id,
			Name = folder.Name,
			FolderAccesses = folder.FolderAccesses.ConvertAll(fa => this.ToModel(fa)),
		};

		public ReceiptDetailsModel ToDetailsModel(Receipt receipt)
		{
			var model = new ReceiptDetailsModel();

			// The summary fields are set first, and the detail fields are added on top of the same
			// model.
			populateReceiptSummary(model, receipt);
			model.GatewayReceiptKey = receipt.GatewayReceiptKey;
			model.FlowMessage = receipt.FlowMessage;
			model.CancelDate = receipt.CancelDate;
			model.FetchDate = receipt.FetchDate;
			// The gross value adds the billing credits back onto the amount charged. For example,
			// Value 80 with 20 in credits gives GrossValue 100 and Discounts 20. Invoice must be
			// loaded with the receipt, or this throws.
			model.GrossValue = receipt.Invoice!.Value + receipt.Invoice.UsedBillingCredits;
			model.Discounts = receipt.Invoice.UsedBillingCredits;

			return model;
		}

		public ReceiptDetailsModel ToDetailsModel(Receipt receipt, BillingInformationModel? billingInfo)
		{
			var model = this.ToDetailsModel(receipt);

			if (billingInfo is not null)
			{
				// Name and identifier come from the individual or the company part, depending on
				// Type. The municipal registration is always read from Company, whatever the type.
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

		public ReceiptDetailsModel ToDetailsModel(Receipt receipt, BillingInformationModel? billingInfo,
			List<string> notifiedEmails)
		{
			var model = this.ToDetailsModel(receipt, billingInfo);
			model.NotifiedEmails = notifiedEmails;
			return model;
		}

		/// <summary>
		/// Returns null when there is no street, even if a city is present. A state without a city
		/// is dropped. For example, "Rua A", "10", "Centro", "Recife", "PE" gives "Rua A, 10 —
		/// Centro — Recife/PE".
		/// </summary>
		private static string? formatReceiptAddress(BillingAddressModel address)
		{
			if (string.IsNullOrEmpty(address.StreetAddress))
				return null;

			var parts = new List<string>();

			var street = address.AddressNumber is { Length: > 0 }
				? address.StreetAddress + ", " + address.AddressNumber
				: address.StreetAddress;

			parts.Add(street);

			if (!string.IsNullOrEmpty(address.Neighborhood))
				parts.Add(address.Neighborhood);

			if (!string.IsNullOrEmpty(address.City))
			{
				if (!string.IsNullOrEmpty(address.State))
					parts.Add(address.City + "/" + address.State);
				else
					parts.Add(address.City);
			}

			return string.Join(" — ", parts);
		}

		private static void populateReceiptSummary(ReceiptSummaryModel model, Receipt receipt)
		{
			model.Id = receipt.Id;
			model.Status = receipt.ReceiptStatus;
			model.PendingAction = receipt.PendingAction;
			model.Type = receipt.Type!;
			model.HasPdf = !string.IsNullOrEmpty(receipt.PdfStorageId);
			model.HasXml = !string.IsNullOrEmpty(receipt.XmlStorageId);
			model.CreationDate = receipt.CreationDate;
			model.IssueDate = receipt.IssueDate;
			model.InvoiceId = receipt.InvoiceId;
			model.InvoiceMonth = receipt.Invoice!.Month;
			model.InvoiceYear = receipt.Invoice.Year;
			model.InvoiceValue = receipt.Invoice.Value;

			// Invoice and Invoice.Subscription must both be loaded. Owner may be absent, in which
			// case the subscription name is used.
			var subscription = receipt.Invoice.Subscription!;
			model.SubscriptionId = receipt.Invoice.SubscriptionId;
			model.IsSubscriptionDeleted = subscription.IsDeleted;
			// A subscription counts as a personal account exactly when it has an owner id.
			model.IsPersonalAccount = subscription.OwnerId.HasValue;
			model.SubscriptionName = subscription.OwnerId.HasValue
				? (subscription.Owner?.Name ?? subscription.Name)
				: subscription.Name;
		}

		public GatewayCustomerValidateModel ToModel(IGatewayErrorTemplate gatewayErrors) => new()
		{
			InvalidNeighborhood = gatewayErrors.CustomerNeighborhood?.Count > 0,
			InvalidStreet = gatewayErrors.CustomerStreet?.Count > 0,
			InvalidZipCode = gatewayErrors.CustomerZipCode?.Count > 0
		};

		/// <summary>
		/// With no gateway customer, both the default type and the card list are null, not empty.
		/// </summary>
		public PaymentMethodsResponse ToModel(GatewayCustomer? gatewayCustomer) => new()
		{
			DefaultPaymentMethodType = gatewayCustomer?.DefaultPaymentMethodType,
			Creditcards = gatewayCustomer?.Creditcards.ConvertAll(
				c => this.ToModel(c, gatewayCustomer.SelectedCreditcardId))
		};

		public PaymentMethodModel ToPaymentMethodModel(GatewayCustomer gatewayCustomer)
		{
			var model = new PaymentMethodModel
			{
				Type = gatewayCustomer.DefaultPaymentMethodType,
			};

			// Only the selected card is included, and it is always marked selected.
			if (gatewayCustomer.SelectedCreditcard is not null)
				model.Creditcard = this.ToModel(gatewayCustomer.SelectedCreditcard, true);

			return model;
		}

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

		public DocumentFlowDetailsModel ToModel(Site.Entities.DocumentFlow flow, DocumentFlowInformation info)
			=> new(this.ToModel(flow))
			{
				AreActionsOrdered = info.AreActionsOrdered,
				FlowActions = info.FlowActions,
				Observers = info.Observers
			};

		/// <summary>
		/// Returns the model passed in, so derived batch models can be filled and then returned in
		/// one expression.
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

		public MeetingModel ToModel(Meeting meeting) => new()
		{
			Id = meeting.Id,
			Date = meeting.Date,
			IsRecordingProcessed = !string.IsNullOrEmpty(meeting.RecordingStorageId),
		};

		public DocumentFlowJson ToJson(DocumentFlowInformation model) => new()
		{
			Version = "1",
			AreActionsOrdered = model.AreActionsOrdered,
			FlowActions = model.FlowActions,
			Observers = model.Observers
		};

		public DocumentFlowInformation ToModel(DocumentFlowJson json) => new()
		{
			AreActionsOrdered = json.AreActionsOrdered,
			FlowActions = json.FlowActions,
			Observers = json.Observers
		};

		public DocumentPendingFlowActionsResponse ToModel(List<FlowAction> flowActions) => new()
		{
			Actions = flowActions.ConvertAll(fa => this.ToFlowActionUserNamesModel(fa))
		};

		public FlowActionUserNamesModel ToFlowActionUserNamesModel(FlowAction flowAction)
		{
			FlowActionType type;
			List<string> names;

			// Each action is mapped by its runtime type, and any other subtype throws. The users
			// of signers, approvers and rule members must be loaded.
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

		public ThemeConfigModel ToModel(Theme theme) => new()
		{
			Primary = theme.Primary,
			Accent = theme.Accent
		};



		public ReminderConfigModel ToModel(ReminderConfig reminderConfig) => new()
		{
			DefaultReminderPeriodInDays = reminderConfig.DefaultReminderPeriodInDays
		};

		public GoogleTagManagerConfigModel ToModel(GoogleTagManagerConfig config) => new()
		{
			Id = config.Id,
			Auth = config.Auth,
			CspNonce = config.CspNonce,
			Preview = config.Preview,
			ResourcePath = config.ResourcePath
		};

		public LegalConfigModel ToModel(LegalConfig config) => new()
		{
			EnablePages = config.EnablePages,
			EnableCookieConsent = config.EnableCookieConsent,
			ConsentVersion = config.ConsentVersion,
			TrackingExcludedPaths = config.TrackingExcludedPaths,
		};

		public TimestamperConfigModel ToModel(TimestamperConfig config) => new()
		{
			Enabled = config.Enabled,
			DisableOrganizationSettingsByNonInstanceAdmin = config.Organization.DisableSettingsByNonInstanceAdmin
		};

		public CloudSignatureSessionConfigModel ToModel(CloudSignatureSessionConfig config) => new()
        {
            Enabled = config.Enabled,
            CheckboxCheckedByDefault = config.CheckboxCheckedByDefault
        };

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

		public SimpleSignatureAuthenticationConfigModel? ToModel(SimpleSignatureAuthenticationConfig config)
		{
			// A null configuration gives a null model instead of an exception, even though the
			// parameter is not declared nullable.
			if (config is null) return null;
			return new()
			{
				EnableDatavalidAuthentication = config.EnableDatavalidAuthentication,
				EnableOtpAuthentication = config.EnableOtpAuthentication,
				EnablePixAuthentication = config.EnablePixAuthentication,
				EnableSelfieAuthentication = config.EnableSelfieAuthentication,
				EnableSmsAuthentication = config.EnableSmsAuthentication,
				EnableWhatsappAuthentication = config.EnableWhatsappAuthentication,
				EnableLivenessAuthentication = config.EnableLivenessAuthentication,
				EnableIdScanAuthentication = config.EnableIdScanAuthentication,
				RequireLivenessOnSelfieAuthentication = config.RequireLivenessOnSelfieAuthentication,
				RequireLivenessOnDatavalidAuthentication = config.RequireLivenessOnDatavalidAuthentication
			};
		}

		public DateTimeConfigModel ToModel(CultureInfo culture) => new()
		{
			ShortDatePattern = culture.DateTimeFormat.ShortDatePattern,
		};

		public WhatsappConfigModel ToModel(WhatsappConfig config) => new()
		{
			EnableSendingRemindersViaLinkSharingOption = config.EnableSendingRemindersViaLinkSharingOption
		};

		public IdentifierScopeModel ToModel(IdentifierScopeConfig config) => new()
		{
			EnableMultipleIdentifiersPerUser = config.EnableMultipleIdentifiersPerUser,
			AllowedIdentifierTypes = config.GetAllowedIdentifierTypes(),
			DefaultIdentifierType = config.GetDefaultIdentifierType(),
			IdentifierModes = config.GetIdentifierModes(),
			GrantIdentifierTypeIsLogin = oidcConfig.IsUsernameCpf(),
			RequireAtLeastOneIdentifier = config.RequireAtLeastOneIdentifier
		};

		public List<DocumentTagModel>? ToModel(List<DocumentTag>? tags)
		{
			// Both a null list and an empty list give null, not an empty list.
			if (tags is null || !tags.Any())
				return null;

			return tags
				.OrderBy(t => t.Label != null ? t.Label : "ZZZZZ" + t.Value)
				.Select(t => this.ToModel(t))
				.ToList();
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

		public DocumentTagData ToData(DocumentTag tag) => new()
		{
			Label = tag.Label,
			Value = tag.Value
		};

		/// <summary>
		/// Both lists are always returned, possibly empty, even though the tuple types are
		/// nullable. Actions other than signers and signer rules are ignored.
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

		public UserData ToUserData(User user, UserUpdateRequest request)
		{
			// Name, email and identifier come from the request. Phone and subject are always kept
			// from the stored user, so an update request cannot change them.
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

		public UserUpdateRequest ToUserUpdate(ParticipantUserModel participantUserModel) => new()
		{
			Email = participantUserModel.Email,
			Identifier = participantUserModel.Identifier,
			IdentifierType = participantUserModel.IdentifierType,
			Name = participantUserModel.Name,
		};
	}
}
