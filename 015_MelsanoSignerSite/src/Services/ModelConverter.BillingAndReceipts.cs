/*
 * Converts billing, receipt, payment, batch, flow, settings and tag data from entities, gateway
 * objects and configuration into the API models the site returns, as one part of the partial
 * ModelConverter. Each conversion builds a new model from its inputs, and several conversions
 * reuse others: the credit card overload taking a selected id defers to the one taking a flag,
 * batch models finish in fillDocumentBatch, and receipt summaries are filled by
 * populateReceiptSummary. Billing details read permissions through roleAuthorizationService and
 * the current time through timeService, and identifier scopes read oidcConfig. No conversion
 * writes back to its source objects.
 */
using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.DocumentFlows;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.DsrRequests;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Receipts;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Payments;
using Melsano.Spa.Engine.Services;
using Subscription = Melsano.Signer.Site.Entities.Subscription;
using Agent = Melsano.Signer.Site.Entities.Agent;
using User = Melsano.Signer.Site.Entities.User;
using Application = Melsano.Signer.Site.Entities.Application;
using SubscriptionAccess = Melsano.Signer.Site.Entities.SubscriptionAccess;
using ApplicationKey = Melsano.Signer.Site.Entities.ApplicationKey;
using SubscriptionModel = Melsano.Signer.Api.SubscriptionModel;
using UserModel = Melsano.Signer.Api.Users.UserModel;
using AuthorizationData = Melsano.Signer.Api.Authorization.AuthorizationData;
using SubscriptionAccessModel = Melsano.Signer.Api.Authorization.SubscriptionAccessModel;
using SubscriptionAccessDetailedModel = Melsano.Signer.Api.Authorization.SubscriptionAccessDetailedModel;
using Melsano.Spa.Engine.Configuration;
using Theme = Melsano.Spa.Engine.Configuration.Theme;
using System.Globalization;
using Melsano.Signer.Site.Configuration.Authentication;
using System.Net;

namespace Melsano.Signer.Site.Services
{
	public partial class ModelConverter : EngineModelConverter<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
		SubscriptionModel, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
		EventTypes, EntityTypes, Roles, RootRoles>
	{
		/// <summary>
		/// Builds the billing view from three sources: plan, block state and notified emails come
		/// from the organization settings, credits and the trial date come from the subscription,
		/// and the Can* flags come from the caller's permissions on that subscription.
		/// </summary>
		public BillingDetailsModel ToModel(BillingInformationModel information, BillingOrganizationSettingsModel settings,
			Subscription sub, ClaimsPrincipal claims)
		{
			// Permissions are resolved against this subscription, so the same user can get
			// different Can* flags on different organizations.
			var permissions = roleAuthorizationService.GetPermissions(claims, sub);

			// Only a trial end date still in the future is returned. A past date, or one equal to
			// the current time, becomes null, so clients can treat a non-null value as an active
			// trial.
			var trialUntilDate = sub.TrialUntilDate != null && timeService.GetDateNow() < sub.TrialUntilDate 
					? sub.TrialUntilDate 
					: null;
			// Each Can* flag is a separate membership test on the resolved permissions, so a
			// caller holding only BillingManage gets CanManage true and the other two false.
			return new BillingDetailsModel()
			{
				Organization = ToOrganizationModel(sub),
				CanManage = permissions.Contains(Permissions.BillingManage),
				CanViewPaymentInfo = permissions.Contains(Permissions.BillingViewPaymentInfo),
				CanPayInvoices = permissions.Contains(Permissions.BillingPayInvoice),
				NotifiedEmails = settings.NotifiedEmails,
				Information = information,
				IsBlocked = settings.IsBlocked,
				CustomPlan = settings.CustomPlan,
				BillingPlan = settings.BillingPlan,
				PendingBillingPlan = settings.PendingBillingPlan,
				BillingCredits = sub.BillingCredits,
				TrialUntilDate = trialUntilDate
			};
		}

		/// <summary>
		/// Maps the stored webhook JSON to the request shape that clients read and edit.
		/// </summary>
		public WebhookSettingsRequest ToModel(WebhookSettingsJson settings)
		{
			var webhook = new WebhookSettingsRequest();

			// A null settings object yields a disabled webhook with default fields. Any non-null
			// settings object means enabled.
			if (settings != null)
			{
				webhook.Enabled = true;
				webhook.Url = settings.Url;
				webhook.Token = settings.Token;
				webhook.AuthType = settings.AuthType;
			}

			return webhook;
		}


		/// <summary>
		/// Only the order id is carried over; the summary holds no other order data.
		/// </summary>
		public CAOrderSummary ToModel(Amplia.Api.Orders.OrderSummary order)
		{
			return new CAOrderSummary
			{
				Id = order.Id,
			};
		}

		/// <summary>
		/// The order's Alias is exposed as Name.
		/// </summary>
		public CAOrderModel ToModel(Amplia.Client.Order order)
		{
			// Parameters may not be in this format, so CPF, birth date and phone are read with
			// null propagation and can be null.
			var parameters = order.GetParametersAs<Amplia.Api.CertificateFormatting.PkiBrazilCertificateParameters>();
			return new CAOrderModel
			{
				Id = order.Id,
				Name = order.Alias,
				EmailAddress = order.EmailAddress,
				Cpf = parameters?.Cpf,
				BirthDate = parameters?.BirthDate,
				PhoneNumber = parameters?.PhoneNumber,
			};
		}

		#region DocumentGeneration
		public DocumentGenerationModel ToModel(DocumentGeneration generation)
		{
			var model = new DocumentGenerationModel()
			{
				FolderId = generation.FolderId,
				SubscriptionId = generation.SubscriptionId
			};

			// Generation-specific fields are set before the shared batch fields are filled.
			return fillDocumentBatch(generation, model);
		}
		#endregion

		#region ElectronicSignatureBatch
		/// <summary>
		/// Each authentication requirement flag is copied one by one, so a new requirement on the
		/// batch entity must also be added here to reach clients. The fields shared by all batches
		/// are filled afterwards by fillDocumentBatch.
		/// </summary>
		public ElectronicSignatureBatchModel ToModel(ElectronicSignatureBatch batch)
		{
			var model = new ElectronicSignatureBatchModel()
			{
				RequireSms = batch.RequireSms,
				RequireWhatsapp = batch.RequireWhatsapp,
				RequireAuthenticatorApp = batch.RequireAuthenticatorApp,
				RequireSelfie = batch.RequireSelfie,
				RequireDatavalid = batch.RequireDatavalid,
				RequirePix = batch.RequirePix,
				RequireLiveness = batch.RequireLiveness,
				RequireIdScan = batch.RequireIdScan
			};

			return fillDocumentBatch(batch, model);
		}
		#endregion

		#region Batch
		/// <summary>
		/// A plain batch has no fields of its own, so only the shared batch fields are filled.
		/// </summary>
		public DocumentBatchModel ToModel(DocumentBatch batch)
		{
			return fillDocumentBatch(batch, new DocumentBatchModel());
		}
		#endregion

		#region ValidationStampConfigModel
		/// <summary>
		/// Several fields are renamed on the way out. Height, Leading, MarginToPage and Trailing
		/// become Summary*-prefixed properties, and ShowOnRight becomes ShowSummaryRight, while the
		/// logo fields keep their names. Keep this mapping in mind when adding stamp settings.
		/// </summary>
		public ValidationStampConfigModel ToModel(ValidationStampConfig validationStampConfig)
		{
			return new ValidationStampConfigModel()
			{
				Enabled = validationStampConfig.Enabled,
				AllowCustomization = validationStampConfig.AllowCustomization,
				AddSimplifiedManifest = validationStampConfig.AddSimplifiedManifest,
				EnableEditFlow = validationStampConfig.EnableEditFlow,
				DisplayOriginalFileWhileDocumentNotConcluded = validationStampConfig.DisplayOriginalFileWhileDocumentNotConcluded,
				LogoHeightCentimeters = validationStampConfig.LogoHeightCentimeters,
				LogoMarginBottomCentimeters = validationStampConfig.LogoMarginBottomCentimeters,
				LogoMarginRightCentimeters = validationStampConfig.LogoMarginRightCentimeters,
				LogoWidthCentimeters = validationStampConfig.LogoWidthCentimeters,
				SummaryHeightCentimeters = validationStampConfig.HeightCentimeters,
				SummaryLeadingCentimeters = validationStampConfig.LeadingCentimeters,
				SummaryMarginToPageCentimeters = validationStampConfig.MarginToPageCentimeters,
				SummaryTrailingCentimeters = validationStampConfig.TrailingCentimeters,
				ShowSummaryRight = validationStampConfig.ShowOnRight,
				ShowLogo = validationStampConfig.ShowLogo,
			};
		}
		#endregion

		#region Dsr Results

		/// <summary>
		/// Gathers the user's stored profile data together with billing information and signature
		/// images supplied by the caller. The array and list are assigned as given, not copied.
		/// </summary>
		public DsrResultsModel ToModel(User user, BillingInformationModel billingInformation, byte[] signatureInitialsImage,
			List<byte[]> signatureImages)
		{
			return new DsrResultsModel()
			{
				Id = user.Id,
				Name = user.Name,
				EmailAddress = user.EmailAddress,
				Identifier = user.Identifier,
				Phone = user.Phone,
				BillingInformation = billingInformation,
				SignatureInitialsImage = signatureInitialsImage,
				SignatureImages = signatureImages
			};
		}

		#endregion

		#region Payments
		/// <summary>
		/// A card counts as selected only when a selected id is given and equals the card's id. For
		/// example, a null selectedCreditcardId marks every card as not selected.
		/// </summary>
		public CreditcardModel ToModel(Creditcard creditcard, Guid? selectedCreditcardId)
		{
			return ToModel(creditcard,
				selectedCreditcardId is not null && creditcard.Id == selectedCreditcardId);
		}

		public CreditcardModel ToModel(Creditcard creditcard, bool isSelected)
		{
			return new CreditcardModel
			{
				Id = creditcard.Id,
				Brand = creditcard.Brand,
				Description = creditcard.Description,
				DisplayNumber = creditcard.DisplayNumber,
				HolderName = creditcard.HolderName,
				Month = creditcard.Month,
				Year = creditcard.Year,
				IsSelected = isSelected
			};
		}

		/// <summary>
		/// The ticket string becomes the Location of the QR code ticket, and the PIX copy text is
		/// taken from the gateway invoice.
		/// </summary>
		public InvoicePixModel ToModel(GatewayInvoice gatewayInvoice, string ticket)
		{
			return new InvoicePixModel()
			{
				Text = gatewayInvoice.PixText,
				QrCodeTicket = new TicketModel
				{
					Location = ticket
				}
			};
		}
		#endregion

		#region Receipts
		/// <summary>
		/// HasPdf and HasXml are derived from whether a storage id is set. For example, a
		/// PdfStorageId of "" or null gives HasPdf false.
		/// </summary>
		public ReceiptModel ToModel(Receipt receipt)
		{
			return new ReceiptModel
			{
				Id = receipt.Id,
				Type = receipt.Type,
				Status = receipt.ReceiptStatus,
				PendingAction = receipt.PendingAction,
				HasPdf = !string.IsNullOrEmpty(receipt.PdfStorageId),
				HasXml = !string.IsNullOrEmpty(receipt.XmlStorageId),
				CreationDate = receipt.CreationDate
			};
		}

		/// <summary>
		/// Filling goes through populateReceiptSummary, so the receipt's Invoice and the invoice's
		/// Subscription must already be loaded.
		/// </summary>
		public ReceiptSummaryModel ToSummaryModel(Receipt receipt)
		{
			var model = new ReceiptSummaryModel();
			populateReceiptSummary(model, receipt);
			return model;
		}

		#endregion

		#region Folders
		/// <summary>
		/// The folder's accesses are converted one by one with ConvertAll, so FolderAccesses must
		/// be loaded and non-null.
		/// </summary>
		public FolderDetailsModel ToDetailsModel(Folder folder)
		{
			return new FolderDetailsModel
			{
				Id = folder.Id,
				Name = folder.Name,
				FolderAccesses = folder.FolderAccesses.ConvertAll(fa => ToModel(fa))
			};
		}

		/// <summary>
		/// Builds on the two-argument ToDetailsModel overload, then attaches the notified emails; a
		/// null list stays null.
		/// </summary>
		public ReceiptDetailsModel ToDetailsModel(Receipt receipt, BillingInformationModel? billingInfo, List<string>? notifiedEmails)
		{
			var model = ToDetailsModel(receipt, billingInfo);
			// Notified emails are set last and overwrite any value the details conversion left.
			model.NotifiedEmails = notifiedEmails;
			return model;
		}

		/// <summary>
		/// Turns a billing address into a single display line for a receipt, and returns null when
		/// the street is missing. The address object itself must not be null.
		/// </summary>
		private static string? formatReceiptAddress(BillingAddressModel address)
		{
			// Without a street the whole address is null, even when city or neighborhood are set.
			if (string.IsNullOrEmpty(address.StreetAddress))
				return null;

			// Parts are joined with " — ". For example, street "Main St", number "10",
			// neighborhood "Downtown", city "Springfield" and state "XY" give "Main St, 10 —
			// Downtown — Springfield/XY". An empty number, neighborhood or state just drops that
			// piece.
			var parts = new List<string>();
			parts.Add(string.IsNullOrEmpty(address.AddressNumber)
				? address.StreetAddress
				: $"{address.StreetAddress}, {address.AddressNumber}");
			if (!string.IsNullOrEmpty(address.Neighborhood))
				parts.Add(address.Neighborhood);
			if (!string.IsNullOrEmpty(address.City))
				parts.Add(string.IsNullOrEmpty(address.State) ? address.City : $"{address.City}/{address.State}");

			return string.Join(" — ", parts);
		}

		/// <summary>
		/// Besides the fields that ReceiptModel also has, this sets the issue date, the invoice's
		/// id, month, year and value, and the subscription's id, name, deleted state and whether it
		/// is a personal account.
		/// </summary>
		private static void populateReceiptSummary(ReceiptSummaryModel model, Receipt receipt)
		{
			model.Id = receipt.Id;
			model.Status = receipt.ReceiptStatus;
			model.PendingAction = receipt.PendingAction;
			model.Type = receipt.Type;
			model.HasPdf = !string.IsNullOrEmpty(receipt.PdfStorageId);
			model.HasXml = !string.IsNullOrEmpty(receipt.XmlStorageId);
			model.CreationDate = receipt.CreationDate;
			model.IssueDate = receipt.IssueDate;
			model.InvoiceId = receipt.InvoiceId;
			// Receipt.Invoice and its Subscription are dereferenced directly, so both must be
			// loaded before calling this.
			model.InvoiceMonth = receipt.Invoice.Month;
			model.InvoiceYear = receipt.Invoice.Year;
			model.InvoiceValue = receipt.Invoice.Value;
			var subscription = receipt.Invoice.Subscription;
			model.SubscriptionId = receipt.Invoice.SubscriptionId;
			model.IsSubscriptionDeleted = subscription.IsDeleted;
			model.IsPersonalAccount = subscription.OwnerId.HasValue;
			// A subscription with an owner counts as a personal account and shows the owner's
			// name. It falls back to the subscription name when the owner is not loaded or has no
			// name.
			model.SubscriptionName = subscription.OwnerId.HasValue
				? (subscription.Owner?.Name ?? subscription.Name)
				: subscription.Name;

		}

		#endregion Receipts

		#region Gateway Customer

		/// <summary>
		/// Each Invalid* flag is true only when the gateway returned a non-null, non-empty error
		/// list for that field. A null list makes ?.Count &gt; 0 false, so the field counts as
		/// valid.
		/// </summary>
		public GatewayCustomerValidateModel ToModel(IGatewayErrorTemplate gatewayErrors)
		{
			return new GatewayCustomerValidateModel()
			{
				InvalidNeighborhood = gatewayErrors.CustomerNeighborhood?.Count > 0,
				InvalidStreet = gatewayErrors.CustomerStreet?.Count > 0,
				InvalidZipCode = gatewayErrors.CustomerZipCode?.Count > 0
			};
		}

		/// <summary>
		/// A null customer yields a response whose method type and card list are both null. Each
		/// card is marked selected against the customer's SelectedCreditcardId.
		/// </summary>
		public PaymentMethodsResponse ToModel(GatewayCustomer gatewayCustomer)
		{
			return new PaymentMethodsResponse
			{
				DefaultPaymentMethodType = gatewayCustomer?.DefaultPaymentMethodType,
				Creditcards = gatewayCustomer?.Creditcards.ConvertAll(c => ToModel(c, gatewayCustomer.SelectedCreditcardId))
			};
		}

		/// <summary>
		/// Unlike the ToModel overload for GatewayCustomer, this dereferences the customer
		/// directly, so it must not be null.
		/// </summary>
		public PaymentMethodModel ToPaymentMethodModel(GatewayCustomer gatewayCustomer)
		{
			var paymentMethod = new PaymentMethodModel
			{
				Type = gatewayCustomer.DefaultPaymentMethodType
			};

			// The credit card is filled only when a card is selected; otherwise only the payment
			// method type is returned.
			if(gatewayCustomer.SelectedCreditcard is not null)
			{
				paymentMethod.Creditcard = ToModel(gatewayCustomer.SelectedCreditcard, isSelected: true);
			}

			return paymentMethod;		
		}

		/// <summary>
		/// The base flow fields come from ToModel(flow). The details model then overlays ordering,
		/// actions and observers from the separately stored flow information.
		/// </summary>
		public DocumentFlowDetailsModel ToModel(DocumentFlow flow, DocumentFlowInformation info)
		{
			return new DocumentFlowDetailsModel(ToModel(flow))
			{
				AreActionsOrdered = info.AreActionsOrdered,
				FlowActions = info.FlowActions,
				Observers = info.Observers
			};
		}
		#endregion

		#region DocumentGeometry

		/// <summary>
		/// A meeting counts as having a processed recording as soon as it has a recording storage
		/// id.
		/// </summary>
		public MeetingModel ToModel(Meeting meeting) 
		{
			return new MeetingModel
			{
				Id = meeting.Id,
				Date = meeting.Date,
				IsRecordingProcessed = !string.IsNullOrEmpty(meeting.RecordingStorageId)
			};
		}

		#endregion

		#region DocumentFlows

		/// <summary>
		/// Always writes Version "1". ToModel(DocumentFlowJson) reads back the same three fields
		/// and ignores Version, so the two conversions round-trip the flow information.
		/// </summary>
		public DocumentFlowJson ToJson(DocumentFlowInformation model)
		{
			return new DocumentFlowJson
			{
				Version = "1",
				AreActionsOrdered = model.AreActionsOrdered,
				FlowActions = model.FlowActions,
				Observers = model.Observers
			};
		}

		public DocumentFlowInformation ToModel(DocumentFlowJson json)
		{
			return new DocumentFlowInformation
			{
				AreActionsOrdered = json.AreActionsOrdered,
				FlowActions = json.FlowActions,
				Observers = json.Observers
			};
		}

		#endregion

		#region Document Status Details
		/// <summary>
		/// Each pending action is converted with ToFlowActionUserNamesModel, which keeps the input
		/// order.
		/// </summary>
		public DocumentPendingFlowActionsResponse ToModel(List<FlowAction> flowActions)
		{
			return new DocumentPendingFlowActionsResponse
			{
				Actions = flowActions.ConvertAll(fa => ToFlowActionUserNamesModel(fa))
			};
		}
		#endregion

		#region Settings
		public ThemeConfigModel ToModel(Theme theme)
		{
			return new ThemeConfigModel
			{
				Primary = theme.Primary,
				Accent = theme.Accent
			};
		}

		public ReminderConfigModel ToModel(ReminderConfig reminderConfig)
		{
			return new ReminderConfigModel
			{
				DefaultReminderPeriodInDays = reminderConfig.DefaultReminderPeriodInDays
			};
		}

		public GoogleTagManagerConfigModel ToModel(GoogleTagManagerConfig config)
		{
			return new GoogleTagManagerConfigModel
			{
				Id = config.Id,
				Auth = config.Auth,
				CspNonce = config.CspNonce,
				Preview = config.Preview,
				ResourcePath = config.ResourcePath
			};
		}

		/// <summary>
		/// config.Organization is dereferenced directly, so the timestamper configuration must
		/// include its organization section.
		/// </summary>
		public TimestamperConfigModel ToModel(TimestamperConfig config) 
		{ 
			return new TimestamperConfigModel
			{
				Enabled = config.Enabled,
				DisableOrganizationSettingsByNonInstanceAdmin = config.Organization.DisableSettingsByNonInstanceAdmin
			};
		}

		public CloudSignatureSessionConfigModel ToModel(CloudSignatureSessionConfig config)
		{
			return new CloudSignatureSessionConfigModel
			{
				Enabled = config.Enabled,
				CheckboxCheckedByDefault = config.CheckboxCheckedByDefault
			};
		}

		/// <summary>
		/// The nullable return lets clients tell a missing configuration apart from one that is
		/// present with methods turned off.
		/// </summary>
		public SimpleSignatureAuthenticationConfigModel? ToModel(SimpleSignatureAuthenticationConfig? config)
		{
			// A missing authentication config maps to null rather than to a model with every
			// method disabled.
			if (config == null)
			{
				return null;
			}
			else
			{
				return new SimpleSignatureAuthenticationConfigModel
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
		}

		/// <summary>
		/// Only the culture's short date pattern is exposed. For example, en-US gives "M/d/yyyy".
		/// </summary>
		public DateTimeConfigModel ToModel(CultureInfo culture)
		{
			return new DateTimeConfigModel
			{
				ShortDatePattern = culture.DateTimeFormat.ShortDatePattern
			};
		}

		public WhatsappConfigModel ToModel(WhatsappConfig config)
		{
			return new WhatsappConfigModel
			{
				EnableSendingRemindersViaLinkSharingOption = config.EnableSendingRemindersViaLinkSharingOption
			};
		}
		#endregion

		#region IdentifierScope

		/// <summary>
		/// Every field comes from the scope configuration except GrantIdentifierTypeIsLogin, which
		/// asks oidcConfig whether the login username is a CPF.
		/// </summary>
		public IdentifierScopeModel ToModel(IdentifierScopeConfig config)
		{
			return new IdentifierScopeModel
			{
				EnableMultipleIdentifiersPerUser = config.EnableMultipleIdentifiersPerUser,
				AllowedIdentifierTypes = config.GetAllowedIdentifierTypes(),
				DefaultIdentifierType = config.GetDefaultIdentifierType(),
				IdentifierModes = config.GetIdentifierModes(),
				GrantIdentifierTypeIsLogin = oidcConfig.IsUsernameCpf(),
				RequireAtLeastOneIdentifier = config.RequireAtLeastOneIdentifier
			};
		}

		#endregion

		#region Document Tags

		public List<DocumentTagModel>? ToModel(List<DocumentTag>? tags)
		{
			// A null or empty list both map to null, never to an empty list.
			if (tags is null || !tags.Any())
			{
				return null;
			}

			// Labeled tags sort by label. Unlabeled tags sort by a key of "ZZZZZ" plus their
			// value, which puts them after labels that sort before that prefix. For example, a
			// label "Contract" and an unlabeled tag with value "abc" give keys "Contract" and
			// "ZZZZZabc", so the labeled tag comes first. The default string comparer is
			// culture-sensitive, so the exact order can depend on the current culture.
			return tags
				.OrderBy(t => t.Label != null ? t.Label : "ZZZZZ" + t.Value)
				.Select(t => ToModel(t))
				.ToList();
		}

		#endregion
	}
}
