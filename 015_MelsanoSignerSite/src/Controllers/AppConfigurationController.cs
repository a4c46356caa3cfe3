/*
 * Serves one anonymous GET at api/app-configuration that gathers dozens of configuration sections
 * and a few runtime facts into a single AppConfigurationModel. The constructor takes every section
 * through dependency injection and unwraps most IOptions wrappers into plain fields; four wrappers
 * (Cloudhub, WhatsApp, identifier scope, contact) are stored as they are and used in Get. Get
 * calls the payment gateway settings provider, the setting service and the system info provider at
 * request time, then hands each section to a ModelConverter overload, some of which combine
 * several sections into one model.
 */
using Melsano.Cloudhub.ClientCore;
using Melsano.Scanner.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Hsm;
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using PaymentGatewayTypes = Melsano.Signer.Api.PaymentGatewayTypes;

namespace Melsano.Signer.Site.Controllers
{
    /// <summary>
    /// AllowAnonymous lets callers who are not signed in reach Get, so every value the converters
    /// place in the response is returned without authentication, and anything added to the model
    /// gets the same reach.
    /// </summary>
    [ApiController]
    [AllowAnonymous]
    [Route("api/app-configuration")]
    public class AppConfigurationController : Controller
    {
        /// <summary>
        /// This field and legalConfig name their types with the full Site.Configuration namespace
        /// while the constructor parameters use the short names; the assignments compile only while
        /// those short names resolve to the same types.
        /// </summary>
        private readonly Melsano.Signer.Site.Configuration.AppGeneralConfig appGeneralConfig;
        private readonly VisualRepresentationConfig visualRepresentationConfig;
        private readonly HsmConfig hsmConfig;
        /// <summary>
        /// GetGeneralSettingsAsync on this service is the only awaited call in Get, making it the
        /// one asynchronous dependency of the endpoint.
        /// </summary>
        private readonly SettingService settingService;
        private readonly NotarizeConfig notarizeConfig;
        private readonly ModelConverter mc;
        /// <summary>
        /// Kept as a service, not a config, because Get asks it for IsConfigured and passes that
        /// flag beside the Amplia config.
        /// </summary>
        private readonly IAmpliaService ampliaService;
        private readonly AmpliaConfig ampliaConfig;
        /// <summary>
        /// The HSM service itself goes to the converter together with HsmConfig, so the HSM part of
        /// the model can draw on both.
        /// </summary>
        private readonly IHsmService hsmService;
        private readonly DocumentTypesConfig documentTypesConfig;
        /// <summary>
        /// The theme's Value is read inside Get, so the theme model reflects whatever the provider
        /// returns at request time.
        /// </summary>
        private readonly IThemeProvider theme;
        /// <summary>
        /// Unlike most fields, this one and the WhatsApp, identifier scope and contact fields keep
        /// their IOptions wrappers; Get reads .Value for the latter three, while the Cloudhub
        /// wrapper itself is passed to the converter.
        /// </summary>
        private readonly IOptions<CloudhubOptions> cloudhubConfig;
        private readonly IOptions<WhatsappConfig> whatsappConfig;
        /// <summary>
        /// GeneralConfig feeds two parts of Get: the app general model, and the default culture
        /// that becomes DateTimeConfig.
        /// </summary>
        private readonly GeneralConfig generalConfig;
        /// <summary>
        /// Only EnableUnsubscribe from this section reaches the response, through the app general
        /// model.
        /// </summary>
        private readonly AppEmailConfig emailConfig;
        private readonly AccessControlConfig accessControlConfig;
        private readonly SignatureTypesConfig signatureTypesConfig;
        private readonly TimestamperConfig timestamperConfig;
        private readonly CloudSignatureSessionConfig cloudSignatureSessionConfig;
        private readonly GoogleTagManagerConfig googleTagManagerConfig;
        private readonly ReminderConfig reminderConfig;
        private readonly BillingConfig billingConfig;
        private readonly BatchesConfig batchesConfig;
        private readonly PrinterFriendlyConfig printerFriendlyConfig;
        /// <summary>
        /// Only its Enabled flag is used, passed into the app general model.
        /// </summary>
        private readonly ZoomConfig zoomConfig;
        private readonly InvoiceReceiptConfig receiptConfig;
        /// <summary>
        /// A provider rather than a bound config: Get calls it on each request and uses its
        /// General.Gateway to decide whether a gateway-specific model is included.
        /// </summary>
        private readonly IPaymentGatewaySettingsProvider paymentGatewaySettings;
        /// <summary>
        /// Has no model of its own; it is merged into the app general model.
        /// </summary>
        private readonly OidcConfig oidcConfig;
        private readonly TrustServicesConfig trustServicesConfig;
        private readonly CscConfig cscConfig;
        private readonly ValidationStampConfig validationStampConfig;
        private readonly ScannerOptions scannerOptions;
        private readonly ElectronicSignatureConfig electronicSignatureConfig;
        private readonly DigitalSignatureConfig digitalSignatureConfig;
        private readonly SupportChatConfig supportChatConfig;
        private readonly EnvelopesConfig envelopesConfig;
        private readonly AdvancedSearchConfig advancedSearchConfig;
        private readonly IOptions<IdentifierScopeConfig> identifierScopeConfig;
        private readonly DocumentAccessValidationConfig documentAccessValidationConfig;
        private readonly TelrivikConfig telrivikConfig;
        private readonly IOptions<ContactConfig> contactConfig;
        private readonly PdfConfig pdfConfig;
        private readonly DocumentDownloadConfig documentDownloadConfig;
        private readonly Melsano.Signer.Site.Configuration.LegalConfig legalConfig;
        /// <summary>
        /// Has no model of its own; it reaches the response only merged into the electronic
        /// signature model.
        /// </summary>
        private readonly DatavalidConfig datavalidConfig;
        /// <summary>
        /// Only ProductVersion from its system info result reaches the response.
        /// </summary>
        private readonly ISystemInfoProvider systemInfoProvider;
        private readonly SocialNameConfig socialNameConfig;
        private readonly CentralizedLinkConfig centralizedLinkConfig;
        public AppConfigurationController(
            IOptions<AppGeneralConfig> appGeneralConfig,
            IOptions<VisualRepresentationConfig> visualRepresentationConfig,
            IOptions<HsmConfig> hsmConfig,
            SettingService settingService,
            IOptions<NotarizeConfig> notarizeConfig,
            ModelConverter modelConverter,
            IOptions<AmpliaConfig> ampliaConfig,
            IAmpliaService ampliaService,
            IHsmService hsmService,
            IOptions<ScannerOptions> scannerOptions,
            IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
            IOptions<DigitalSignatureConfig> digitalSignatureConfig,
            IOptions<DocumentTypesConfig> documentTypesConfig,
            IOptions<SupportChatConfig> supportChatConfig,
            IThemeProvider themeProvider,
            IOptions<ValidationStampConfig> validationStampConfig,
            IOptions<TrustServicesConfig> trustServicesConfig,
            IOptions<CloudhubOptions> cloudhubConfig,
            IOptions<OidcConfig> oidcConfig,
            IPaymentGatewaySettingsProvider paymentGatewaySettings,
            IOptions<InvoiceReceiptConfig> receiptConfig,
            IOptions<ZoomConfig> zoomConfig,
            IOptions<EnvelopesConfig> envelopesConfig,
            IOptions<BatchesConfig> batchesConfig,
            IOptions<PrinterFriendlyConfig> printerFriendlyConfig,
            IOptions<BillingConfig> billingConfig,
            IOptions<ReminderConfig> reminderConfig,
            IOptions<GoogleTagManagerConfig> googleTagManagerConfig,
            IOptions<AccessControlConfig> accessControlConfig,
            IOptions<TimestamperConfig> timestamperConfig,
            IOptions<CloudSignatureSessionConfig> cloudSignatureSessionConfig,
            IOptions<AppEmailConfig> emailConfig,
            IOptions<SignatureTypesConfig> signatureTypesConfig,
            IOptions<CscConfig> cscConfig,
            IOptions<GeneralConfig> generalConfig,
            IOptions<WhatsappConfig> whatsappConfig,
            IOptions<IdentifierScopeConfig> identifierScopeConfig,
            IOptions<DocumentAccessValidationConfig> documentAccessValidationConfig,
            IOptions<TelrivikConfig> telrivikConfig,
            IOptions<AdvancedSearchConfig> advancedSearchConfig,
            IOptions<ContactConfig> contactConfig,
            IOptions<PdfConfig> pdfConfig,
            IOptions<DocumentDownloadConfig> documentDownloadConfig,
            IOptions<LegalConfig> legalConfig,
            IOptions<DatavalidConfig> datavalidConfig,
            ISystemInfoProvider systemInfoProvider,
            IOptions<SocialNameConfig> socialNameConfig,
            IOptions<CentralizedLinkConfig> centralizedLinkConfig)
        {
            // The assignments do not follow the parameter order and none depends on another, so
            // their order can change freely; each .Value read here fixes the config object the
            // field holds for the life of this controller instance.
            this.centralizedLinkConfig = centralizedLinkConfig.Value;
            this.appGeneralConfig = appGeneralConfig.Value;
            this.visualRepresentationConfig = visualRepresentationConfig.Value;
            this.hsmConfig = hsmConfig.Value;
            this.settingService = settingService;
            this.notarizeConfig = notarizeConfig.Value;
            mc = modelConverter;
            this.ampliaService = ampliaService;
            this.ampliaConfig = ampliaConfig.Value;
            this.hsmService = hsmService;
            this.documentTypesConfig = documentTypesConfig.Value;
            theme = themeProvider;
            this.cloudhubConfig = cloudhubConfig;
            this.whatsappConfig = whatsappConfig;
            this.generalConfig = generalConfig.Value;
            this.cscConfig = cscConfig.Value;
            this.accessControlConfig = accessControlConfig.Value;
            this.signatureTypesConfig = signatureTypesConfig.Value;
            this.timestamperConfig = timestamperConfig.Value;
            this.cloudSignatureSessionConfig = cloudSignatureSessionConfig.Value;
            this.googleTagManagerConfig = googleTagManagerConfig.Value;
            this.reminderConfig = reminderConfig.Value;
            this.billingConfig = billingConfig.Value;
            this.batchesConfig = batchesConfig.Value;
            this.printerFriendlyConfig = printerFriendlyConfig.Value;
            this.zoomConfig = zoomConfig.Value;
            this.receiptConfig = receiptConfig.Value;
            this.paymentGatewaySettings = paymentGatewaySettings;
            this.oidcConfig = oidcConfig.Value;
            this.trustServicesConfig = trustServicesConfig.Value;
            this.validationStampConfig = validationStampConfig.Value;
            this.scannerOptions = scannerOptions.Value;
            this.electronicSignatureConfig = electronicSignatureConfig.Value;
            this.digitalSignatureConfig = digitalSignatureConfig.Value;
            this.supportChatConfig = supportChatConfig.Value;
            this.envelopesConfig = envelopesConfig.Value;
            this.emailConfig = emailConfig.Value;
            this.telrivikConfig = telrivikConfig.Value;
            this.advancedSearchConfig = advancedSearchConfig.Value;
            this.identifierScopeConfig = identifierScopeConfig;
            this.documentAccessValidationConfig = documentAccessValidationConfig.Value;
            // Contact config is read twice in Get: once for its own model and once to derive the
            // advanced search flag, which is true only when contact is not Disabled.
            this.contactConfig = contactConfig;
            this.pdfConfig = pdfConfig.Value;
            this.documentDownloadConfig = documentDownloadConfig.Value;
            this.legalConfig = legalConfig.Value;
            this.datavalidConfig = datavalidConfig.Value;
            this.systemInfoProvider = systemInfoProvider;
            this.socialNameConfig = socialNameConfig.Value;
        }


        /// <summary>
        /// Every member except GeneralSettings is built synchronously from fields. Several
        /// converters merge sections: the app general model takes OIDC config, Zoom Enabled, email
        /// EnableUnsubscribe and GeneralConfig, electronic signature is combined with Datavalid,
        /// and advanced search gets the negated contact Disabled flag. IuguConfig is filled only
        /// when the provider reports PaymentGatewayTypes.Iugu as the gateway; a settings result
        /// whose General.Gateway is any other value yields a model with PaymentGatewayConfig set
        /// and IuguConfig null. DateTimeConfig comes from GeneralConfig's default culture rather
        /// than from a section of its own.
        /// </summary>
        [HttpGet]
        public async Task<AppConfigurationModel> Get()
        {
            // Get the payment gateway settings
            var paymentGateway = paymentGatewaySettings.Get();

            // collect all sort of configuration values and return it
            return new()
            {
                GeneralSettings = await settingService.GetGeneralSettingsAsync(),
                DocumentTypesConfig = mc.ToModel(documentTypesConfig),
                ElectronicSignatureConfig = mc.ToModel(electronicSignatureConfig,datavalidConfig),
                DigitalSignatureConfig = mc.ToModel(digitalSignatureConfig),
                AppGeneralConfig = mc.ToModel(appGeneralConfig, oidcConfig, zoomConfig.Enabled, emailConfig.EnableUnsubscribe, generalConfig),
                VisualRepresentationConfig = mc.ToModel(visualRepresentationConfig),
                HsmConfig = mc.ToModel(hsmConfig, hsmService),
                NotarizeConfig = mc.ToModel(notarizeConfig),
                AmpliaConfig = mc.ToModel(ampliaConfig, ampliaService.IsConfigured),
                ScannerOptions = mc.ToModel(scannerOptions),
                SupportChatConfig = mc.ToModel(supportChatConfig),
                ValidationStampConfig = mc.ToModel(validationStampConfig),
                TspConfig = mc.ToModel(trustServicesConfig),
                CloudhubConfig = mc.ToModel(cloudhubConfig),
                CscConfig = mc.ToModel(cscConfig),
                PaymentGatewayConfig = mc.ToModel(paymentGateway.General),
                IuguConfig = paymentGateway.General.Gateway == PaymentGatewayTypes.Iugu ? mc.ToModel(paymentGateway.Iugu) : null,
                ReceiptConfig = mc.ToModel(receiptConfig),
                BatchesConfig = mc.ToModel(batchesConfig),
                EnvelopesConfig = mc.ToModel(envelopesConfig),
                PrinterFriendlyConfig = mc.ToModel(printerFriendlyConfig),
                ThemeConfig = mc.ToModel(theme.Value),
                BillingConfig = mc.ToModel(billingConfig),
                ReminderConfig = mc.ToModel(reminderConfig),
                GoogleTagManagerConfig = mc.ToModel(googleTagManagerConfig),
                AccessControlConfig = mc.ToModel(accessControlConfig),
                TimestamperConfig = mc.ToModel(timestamperConfig),
                CloudSignatureSessionConfig = mc.ToModel(cloudSignatureSessionConfig),
                SignatureTypesConfig = mc.ToModel(signatureTypesConfig),
                DateTimeConfig = mc.ToModel(generalConfig.GetDefaultCultureInfo()),
                WhatsappConfig = mc.ToModel(whatsappConfig.Value),
                IdentifierScopeConfig = mc.ToModel(identifierScopeConfig.Value),
                TelrivikConfig = mc.ToModel(telrivikConfig),
                DocumentAccessValidationConfig = mc.ToModel(documentAccessValidationConfig),
                ContactConfig = mc.ToModel(contactConfig.Value),
                AdvancedSearchConfig = mc.ToModel(advancedSearchConfig, !contactConfig.Value.Disabled),
                PdfConfig = mc.ToModel(pdfConfig),
                DocumentDownloadConfig = mc.ToModel(documentDownloadConfig),
                LegalConfig = mc.ToModel(legalConfig),
                ProductVersion = systemInfoProvider.GetSystemInfo().ProductVersion,
                SocialNameConfig = mc.ToModel(socialNameConfig),
                CentralizedLinkConfig = mc.ToModel(centralizedLinkConfig),
            };
        }
    }
}
