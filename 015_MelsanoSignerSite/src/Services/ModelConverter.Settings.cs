/*
 * Maps each settings section to its client model, mostly field by field. A few fields are derived
 * instead: Enabled is flipped from a Disabled setting, a flag is combined with the state of
 * another feature, or a value is supplied by the caller. Settings enums cross into the API's enums
 * through byName, which matches by member name instead of numeric value, so the two enum types may
 * differ in order and numbering. The methods read no state of the class and need no particular
 * call order.
 */
using Melsano.Cloudhub.ClientCore;
using Melsano.Scanner.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services.Hsm;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using HsmServiceTypes = Melsano.Signer.Api.Settings.HsmServiceTypes;
using PaymentGatewayTypes = Melsano.Signer.Api.Settings.PaymentGatewayTypes;
using ReceiptTypes = Melsano.Signer.Api.Settings.ReceiptTypes;
using NotaryTypes = Melsano.Signer.Api.Settings.NotaryTypes;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// The application settings sent to clients (AppConfigurationController): each section of the site's settings as the
/// 030 model of that section, member by member under the same names. An enum of the settings is sent as the model's
/// member of the same name, else as the model's zero value.
/// </summary>
public partial class ModelConverter
{
	/// <summary>
	/// Matches by member name, case-sensitively, and a name that TModel lacks yields TModel's zero
	/// value. A value with no name prints as its number, and TryParse accepts that number, so an
	/// unnamed 7 stays 7 in TModel.
	/// </summary>
	private static TModel byName<TModel>(Enum value) where TModel : struct, Enum
		=> Enum.TryParse<TModel>(value.ToString(), out var model) ? model : default;

	/// <summary>
	/// EnabledOptions is computed by the config's GetDocumentTypes instead of being copied from a
	/// stored field.
	/// </summary>
	public DocumentTypesConfigModel ToModel(DocumentTypesConfig config) => new()
	{
		Enabled = config.Enabled,
		EnabledOptions = config.GetDocumentTypes(),
	};

	public ElectronicSignatureConfigModel ToModel(ElectronicSignatureConfig config, DatavalidConfig datavalidConfig) => new()
	{
		Enabled = config.Enabled,
		EnableSmsAuthentication = config.EnableSmsAuthentication,
		EnableWhatsappAuthentication = config.EnableWhatsappAuthentication,
		EnableOtpAuthentication = config.EnableOtpAuthentication,
		EnableSelfieAuthentication = config.EnableSelfieAuthentication,
		EnableDatavalidAuthentication = config.EnableDatavalidAuthentication,
		EnablePixAuthentication = config.EnablePixAuthentication,
		EnableLivenessAuthentication = config.EnableLivenessAuthentication,
		EnableIdScanAuthentication = config.EnableIdScanAuthentication,
		AllowCustomAuthentication = config.AllowCustomAuthentication,
		DefaultCustomAuthentication = config.DefaultCustomAuthentication,
		RequireLivenessOnSelfieAuthentication = config.RequireLivenessOnSelfieAuthentication,
		RequireLivenessOnDatavalidAuthentication = config.RequireLivenessOnDatavalidAuthentication,
		EnableElectronicSignatureOfTermsOfUse = config.EnableElectronicSignatureOfTermsOfUse,
		IsAllowedByDefault = config.IsAllowedByDefault,
		IsGeolocationRequired = config.IsGeolocationRequired,
		CollectGeolocation = config.CollectGeolocation,
		IsRequired = config.IsRequired,
		AdditionalInfoUrl = config.AdditionalInfoUrl,
		HideEvidencesInPublicValidation = config.HideEvidencesInPublicValidation,
	};

	public DigitalSignatureConfigModel ToModel(DigitalSignatureConfig config) => new()
	{
		CollectEvidences = config.CollectEvidences,
		IsGeolocationRequired = config.IsGeolocationRequired,
	};

	/// <summary>
	/// Mostly a copy of the general settings. EnableVideoConferences and EmailUnsubscribeEnabled
	/// come from the caller, and SupportEmailAddress and DefaultCulture come from the engine's
	/// GeneralConfig. The accepted MIME types, forbidden virtual cameras and certificate type
	/// options are produced by methods of the config.
	/// </summary>
	public AppGeneralConfigModel ToModel(AppGeneralConfig config, OidcConfig oidc, bool videoConferencesEnabled, bool emailUnsubscribeEnabled, GeneralConfig general) => new()
	{
		EnableDocumentAuthentication = config.EnableDocumentAuthentication,
		EnableBilling = config.EnableBilling,
		EnableSignaturePositioning = config.EnableSignaturePositioning,
		EnableSignatureMarksDownload = config.EnableSignatureMarksDownload,
		EnablePrinterFriendlyDownload = config.EnablePrinterFriendlyDownload,
		EnableSigningTagsDownload = config.EnableSigningTagsDownload,
		UserManualUrl = config.UserManualUrl,
		MaxItemsRetrievedInOrganizationFilter = config.MaxItemsRetrievedInOrganizationFilter,
		MaxItemsRetrievedInFolderFilter = config.MaxItemsRetrievedInFolderFilter,
		MaxItemsRetrievedInTemplateFilter = config.MaxItemsRetrievedInTemplateFilter,
		MaxItemsRetrievedInBillingPlanFilter = config.MaxItemsRetrievedInBillingPlanFilter,
		MaxItemsRetrievedInSubmitterFilter = config.MaxItemsRetrievedInSubmitterFilter,
		EnableSubmittedByFilter = config.EnableSubmittedByFilter,
		AreActionsOrderedByDefault = config.AreActionsOrderedByDefault,
		FilterCertificatesByIdentifier = config.FilterCertificatesByIdentifier,
		FilterCertificatesByEmailIfNoIdentifier = config.FilterCertificatesByEmailIfNoIdentifier,
		FilterCertificatesByKeyUsage = config.FilterCertificatesByKeyUsage,
		FilterDocumentsByPendingForMe = config.FilterDocumentsByPendingForMe,
		IdentifierType = config.IdentifierType,
		HidePoweredBy = config.HidePoweredBy,
		AllowSetFlowActionEmail = config.AllowSetFlowActionEmail,
		AllowSetFlowActionPhoneNumber = config.AllowSetFlowActionPhoneNumber,
		// Required unless the identifier mode of the default type (the site's CountryIdentifierMode) is nullable.
		IsCountryIdentifierRequired = !config.CountryIdentifierMode.IsNullable(),
		DefaultCurrency = config.DefaultCurrency,
		DocumentAcceptedMimeTypes = config.DocumentAcceptedTypes(),
		AttachmentAcceptedMimeTypes = config.AttachmentAcceptedTypes(),
		EnableVideoConferences = videoConferencesEnabled,
		HidePublicAreaMenuLinks = config.HidePublicAreaMenuLinks,
		MaskUserIdentifier = config.MaskUserIdentifier,
		MaskUserEmailAddress = config.MaskUserEmailAddress,
		// Access requests are mailed to this address (NotificationService refuses them without it).
		AllowAccessRequests = !string.IsNullOrEmpty(config.AccessRequestEmailAddress),
		NumberSignaturesPerValidationRound = config.NumberSignaturesPerValidationRound,
		FlowActionTitleDisplayedByDefault = config.FlowActionTitleDisplayedByDefault,
		MenuIframeUrl = config.MenuIframeUrl,
		HideParticipantsListAndOrderOfActionsForNonManagers = config.HideParticipantsListAndOrderOfActionsForNonManagers,
		DisablePendingFlowActionsApi = config.DisablePendingFlowActionsApi,
		DocumentExpirationTime = config.DocumentExpirationTime,
		DisableConcludedFlowEdit = config.DisableConcludedFlowEdit,
		DisableOrganizationRenameByNonInstanceAdmin = config.DisableOrganizationRenameByNonInstanceAdmin,
		AllowCreateDocumentsByDefault = config.AllowCreateDocumentsByDefault,
		RequireFolderSelectionWhenCreatingDocuments = config.RequireFolderSelectionWhenCreatingDocuments,
		MaxWebhooksPerOrganization = config.MaxWebhooksPerOrganization,
		EmailUnsubscribeEnabled = emailUnsubscribeEnabled,
		AllowCreateOrganizationsByDefault = config.AllowCreateOrganizationsByDefault,
		EnableSignaturesManifestDownloadInDocumentValidation = config.EnableSignaturesManifestDownloadInDocumentValidation,
		SupportEmailAddress = general.SupportEmailAddress,
		VCamBlacklist = config.ForbiddenVirtualCameras(),
		HideDownloadOptionForPendingDocuments = config.HideDownloadOptionForPendingDocuments,
		EnableInitialStepForActionInPublicArea = config.EnableInitialStepForActionInPublicArea,
		DisableRefuseSignature = config.DisableRefuseSignature,
		EnableDocumentValidationInThePublicArea = config.EnableDocumentValidationInThePublicArea,
		DefaultCulture = general.DefaultCulture,
		DisableNotifyParticipantsOnDocumentDeleted = config.DisableNotifyParticipantsOnDocumentDeleted,
		PublicUploadEnabled = config.PublicUploadEnabled,
		UseMonotonicDashboard = config.UseMonotonicDashboard,
		DisableWebPkiQrCodeSignature = config.DisableWebPkiQrCodeSignature,
		AllowBasicAndOperatorUsersToManageContacts = config.AllowBasicAndOperatorUsersToManageContacts,
		CertificateTypeOptions = config.GetValidCertificateTypeOptions(),
		EnableDocumentPause = config.EnableDocumentPause,
	};

	/// <summary>
	/// Sizes are passed through unconverted, in centimetres on an A4 page.
	/// </summary>
	public VisualRepresentationConfigModel ToModel(VisualRepresentationConfig config) => new()
	{
		Enabled = config.Enabled,
		SignaturePositioningRequired = config.SignaturePositioningRequired,
		SignaturePositioningEnabledByDefault = config.SignaturePositioningEnabledByDefault,
		SignatureWidthCentimetersOnA4 = config.SignatureWidthCentimetersOnA4,
		SignatureHeightCentimetersOnA4 = config.SignatureHeightCentimetersOnA4,
		SignatureInitialsWidthCentimetersOnA4 = config.SignatureInitialsWidthCentimetersOnA4,
		SignatureInitialsHeightCentimetersOnA4 = config.SignatureInitialsHeightCentimetersOnA4,
		AuthenticationStampWidthCentimetersOnA4 = config.AuthenticationStampWidthCentimetersOnA4,
		AuthenticationStampHeightCentimetersOnA4 = config.AuthenticationStampHeightCentimetersOnA4,
		DisableAutomaticSignaturePositioning = config.DisableAutomaticSignaturePositioning,
		EnableSignaturePositionConfirmation = config.EnableSignaturePositionConfirmation,
	};

	/// <summary>
	/// Type is mapped by name, so an HSM type that the API enum lacks reaches the client as its
	/// zero value.
	/// </summary>
	public HsmConfigModel ToModel(HsmConfig config, IHsmService hsmService) => new()
	{
		Enabled = config.Enabled,
		EnableLocalCA = config.EnableLocalCA,
		Type = byName<HsmServiceTypes>(config.Type),
		ImageUrl = config.ImageUrl,
		Name = config.Name,
		// The disabled HSM service answers nothing (it throws): its PIN support is read only when the HSM is on.
		SupportsPinProtection = config.Enabled && hsmService.SupportsPinProtection,
	};

	/// <summary>
	/// A null notary list becomes an empty one. Each notary's Type goes through byName, and its Url
	/// is null when GetEndpointUrl gives null.
	/// </summary>
	public NotarizeConfigModel ToModel(NotarizeConfig config) => new()
	{
		Enabled = config.Enabled,
		Notaries = (config.Notaries ?? []).Select(n => new NotaryConfigModel
		{
			Type = byName<NotaryTypes>(n.Type),
			Url = n.GetEndpointUrl(false)?.ToString(),
			Name = n.GetName(),
		}).ToList(),
	};

	/// <summary>
	/// IsConfigured is decided by the caller; only the attribute certificate flag is read from this
	/// section.
	/// </summary>
	public AmpliaConfigModel ToModel(AmpliaConfig config, bool isConfigured) => new()
	{
		IsConfigured = isConfigured,
		EnableAttributeCertificate = config.EnableAttributeCertificate,
	};

	/// <summary>
	/// The scanner options store Disabled, so Enabled is its negation.
	/// </summary>
	public ScannerOptionsModel ToModel(ScannerOptions options) => new() { Enabled = !options.Disabled };

	/// <summary>
	/// The model is always empty: no setting of this section reaches the client.
	/// </summary>
	public SupportChatConfigModel ToModel(SupportChatConfig config) => new();

	public TspConfigModel ToModel(TrustServicesConfig config) => new()
	{
		Enabled = config.Enabled,
		DiscoveryEnabled = config.DiscoveryEnabled,
	};

	/// <summary>
	/// Reads the bound options value, and Enabled is the negation of Disabled, as for the scanner.
	/// </summary>
	public CloudhubConfigModel ToModel(IOptions<CloudhubOptions> options) => new() { Enabled = !options.Value.Disabled };

	public CscConfigModel ToModel(CscConfig config) => new() { Enabled = config.Enabled };

	/// <summary>
	/// Gateway is mapped by name into the API's enum and gets the zero value when the API enum has
	/// no member with that name.
	/// </summary>
	public PaymentGatewayConfigModel ToModel(PaymentGatewayConfig config) => new()
	{
		Enabled = config.Enabled,
		Gateway = byName<PaymentGatewayTypes>(config.Gateway),
	};

	/// <summary>
	/// PaymentMethods is built by GetPaymentMethods instead of being copied from a stored field.
	/// </summary>
	public IuguConfigModel ToModel(IuguConfig config) => new()
	{
		AccountId = config.AccountId,
		TestMode = config.TestMode,
		PaymentMethods = config.GetPaymentMethods(),
	};

	/// <summary>
	/// ReceiptType is mapped by name, like the other settings enums.
	/// </summary>
	public InvoiceReceiptConfigModel ToModel(InvoiceReceiptConfig config) => new()
	{
		Enabled = config.Enabled,
		ReceiptType = byName<ReceiptTypes>(config.ReceiptType),
	};

	public BatchesConfigModel ToModel(BatchesConfig config) => new() { NotifyParticipantsDefaultValue = config.NotifyParticipantsDefaultValue };

	public EnvelopesConfigModel ToModel(EnvelopesConfig config) => new() { MaxNumberFiles = config.MaxNumberFiles };

	/// <summary>
	/// Layout measures go out in centimetres exactly as configured.
	/// </summary>
	public PrinterFriendlyConfigModel ToModel(PrinterFriendlyConfig config) => new()
	{
		AllowCustomization = config.AllowCustomization,
		ShowSummaryRight = config.ShowSummaryRight,
		SummaryHeightCentimeters = config.SummaryHeightCentimeters,
		SummaryLeadingCentimeters = config.SummaryLeadingCentimeters,
		SummaryTrailingCentimeters = config.SummaryTrailingCentimeters,
		SummaryMarginToPageCentimeters = config.SummaryMarginToPageCentimeters,
		LogoWidthCentimeters = config.LogoWidthCentimeters,
		LogoHeightCentimeters = config.LogoHeightCentimeters,
		LogoMarginRightCentimeters = config.LogoMarginRightCentimeters,
		LogoMarginBottomCentimeters = config.LogoMarginBottomCentimeters,
		ShowLogo = config.ShowLogo,
	};

	public BillingConfigModel ToModel(BillingConfig config) => new()
	{
		Enabled = config.Enabled,
		EnableBillingPlanHiring = config.EnableBillingPlanHiring,
		AllowBasicUsersToViewOrganizationBillingInformation = config.AllowBasicUsersToViewOrganizationBillingInformation,
	};

	public AccessControlConfigModel ToModel(AccessControlConfig config) => new()
	{
		IsOpen = config.IsOpen,
		BlockPersonalAccounts = config.BlockPersonalAccounts,
	};

	public TelrivikConfigModel ToModel(TelrivikConfig config) => new() { Enabled = config.Enabled };

	public ContactConfigModel ToModel(ContactConfig config) => new() { Disabled = config.Disabled };

	/// <summary>
	/// Contacts are offered in the search only while the contact feature is on.
	/// </summary>
	public AdvancedSearchConfigModel ToModel(AdvancedSearchConfig config, bool contactsEnabled) => new()
	{
		Disabled = config.Disabled,
		AllowIncludeContacts = contactsEnabled && config.AllowIncludeContacts,
		DefaultIncludeContacts = contactsEnabled && config.DefaultIncludeContacts,
		AllowIncludeExternalUsers = config.AllowIncludeExternalUsers,
		DefaultIncludeExternalUsers = config.DefaultIncludeExternalUsers,
	};

	/// <summary>
	/// The whole mapping is delegated to PdfConfigMapper.
	/// </summary>
	public PdfConfigModel ToModel(PdfConfig config) => PdfConfigMapper.ToModel(config);

	public SocialNameConfigModel ToModel(SocialNameConfig config) => new() { Enabled = config.Enabled };

	public CentralizedLinkConfigModel ToModel(CentralizedLinkConfig config) => new()
	{
		Enabled = config.Enabled,
		RequireDigitalSignature = config.RequireDigitalSignature,
		AllowRefusal = config.AllowRefusal,
	};
}
