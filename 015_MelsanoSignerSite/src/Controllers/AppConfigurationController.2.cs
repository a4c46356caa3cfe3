/*
 * Serves anonymous callers one snapshot of the site's configuration for the client layout at GET
 * api/app-configuration. The constructor receives dozens of option objects and services and
 * unwraps most options to their Value. The WhatsApp, identifier scope and contact options stay
 * wrapped, and Get reads them on each call. Get awaits the general settings from SettingService,
 * then builds every other section synchronously through ModelConverter. Some sections combine
 * several configs or live service state. Nothing is written back, and each request builds a new
 * model.
 */
using Melsano.Pki.BrazilTrustServices;
using Melsano.Scanner.Client;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Integrations.Telrivik.LocalProxy;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Services.Hsm;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Controllers
{
    /// <summary>
    /// AllowAnonymous lets this endpoint skip authorization, so every section ModelConverter emits
    /// in Get reaches callers who are not logged in.
    /// </summary>
    [ApiController]
    [AllowAnonymous]
    [Route("api/app-configuration")]
    public class AppConfigurationController : Controller
    {
        /// <summary>
        /// Most fields hold the already unwrapped Value of an IOptions parameter, and only Get
        /// reads them.
        /// </summary>
        private readonly AppGeneralConfig appGeneralConfig;
        private readonly VisualRepresentationConfig visualRepresentationConfig;
        private readonly HsmConfig hsmConfig;
        private readonly SettingService settingService;
        private readonly NotarizeConfig notarizeConfig;
        /// <summary>
        /// The single ModelConverter used for every section of Get. It turns each config into the
        /// API model sent to the client.
        /// </summary>
        private readonly ModelConverter mc;
        /// <summary>
        /// These are services, not configs: Get consults ampliaService for IsConfigured and passes
        /// hsmService into the HSM conversion.
        /// </summary>
        private readonly IAmpliaService ampliaService;
        private readonly AmpliaConfig ampliaConfig;
        private readonly IHsmService hsmService;
        private readonly DocumentTypesConfig documentTypesConfig;
        private readonly IThemeProvider theme;
        /// <summary>
        /// Kept as the IOptions wrapper, not its Value, and unwrapped inside Get. The same holds
        /// for identifierScopeConfig and contactConfig.
        /// </summary>
        private readonly IOptions<WhatsappConfig> whatsappConfig;
        /// <summary>
        /// This is the Spa engine GeneralConfig, a separate type from AppGeneralConfig. It feeds
        /// both the app general section and the default culture used for dates.
        /// </summary>
        private readonly Spa.Engine.Configuration.GeneralConfig generalConfig;
        /// <summary>
        /// Email and Zoom have no section of their own. Only emailConfig.EnableUnsubscribe and
        /// zoomConfig.Enabled reach the client, through the app general section.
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
        private readonly ZoomConfig zoomConfig;
        private readonly InvoiceReceiptConfig receiptConfig;
        private readonly IuguConfig iuguConfig;
        private readonly PaymentGatewayConfig paymentGatewayConfig;
        /// <summary>
        /// Also a Spa engine type. It is folded into the app general section rather than sent on
        /// its own.
        /// </summary>
        private readonly Spa.Engine.Configuration.OidcConfig oidcConfig;
        private readonly TrustServicesConfig trustServicesConfig;
        private readonly CscConfig cscConfig;
        private readonly ValidationStampConfig validationStampConfig;
        private readonly ScannerOptions scannerOptions;
        private readonly ElectronicSignatureConfig electronicSignatureConfig;
        private readonly SupportChatConfig supportChatConfig;
        private readonly EnvelopesConfig envelopesConfig;
        private readonly AdvancedSearchConfig advancedSearchConfig;
        private readonly IOptions<IdentifierScopeConfig> identifierScopeConfig;
        private readonly DocumentAccessValidationConfig documentAccessValidationConfig;
        private readonly TelrivikConfig telrivikConfig;
        private readonly IOptions<ContactConfig> contactConfig;
        private readonly PdfConfig pdfConfig;
        private readonly DocumentDownloadConfig documentDownloadConfig;


        /// <summary>
        /// Parameter order differs from field order, and each value is stored by name. Adding a
        /// config therefore needs a parameter, a field, an assignment here and a line in Get.
        /// </summary>
        public AppConfigurationController(IOptions<AppGeneralConfig> appGeneralConfig,
                                          IOptions<VisualRepresentationConfig> visualRepresentationConfig,
                                          IOptions<HsmConfig> hsmConfig, SettingService settingService, IOptions<NotarizeConfig> notarizeConfig, ModelConverter modelConverter,
                                          IOptions<AmpliaConfig> ampliaConfig,
                                          IAmpliaService ampliaService,
                                          IHsmService hsmService,
                                          IOptions<ScannerOptions> scannerOptions,
                                          IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
                                          IOptions<DocumentTypesConfig> documentTypesConfig,
                                          IOptions<SupportChatConfig> supportChatConfig,
                                          IThemeProvider themeProvider,
                                          IOptions<ValidationStampConfig> validationStampConfig,
                                          IOptions<TrustServicesConfig> trustServicesConfig,
                                          IOptions<IuguConfig> iuguConfig,
                                          IOptions<Spa.Engine.Configuration.OidcConfig> oidcConfig,
                                          IOptions<PaymentGatewayConfig> paymentGatewayConfig,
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
                                          IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig,
                                          IOptions<WhatsappConfig> whatsappConfig,
                                          IOptions<IdentifierScopeConfig> identifierScopeConfig,
                                          IOptions<DocumentAccessValidationConfig> documentAccessValidationConfig,
                                          IOptions<TelrivikConfig> telrivikConfig,
                                          IOptions<AdvancedSearchConfig> advancedSearchConfig,
                                          IOptions<ContactConfig> contactConfig,
                                          IOptions<PdfConfig> pdfConfig,
                                          IOptions<DocumentDownloadConfig> documentDownloadConfig)
        {
            this.appGeneralConfig = appGeneralConfig.Value;
            this.visualRepresentationConfig = visualRepresentationConfig.Value;
            this.hsmConfig = hsmConfig.Value;
            this.settingService = settingService;
            this.notarizeConfig = notarizeConfig.Value;
            this.mc = modelConverter;
            this.ampliaService = ampliaService;
            this.ampliaConfig = ampliaConfig.Value;
            this.hsmService = hsmService;
            this.documentTypesConfig = documentTypesConfig.Value;
            this.theme = themeProvider;
            // Stored without .Value, like identifierScopeConfig and contactConfig below, so these
            // three are unwrapped only when Get runs.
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
            this.iuguConfig = iuguConfig.Value;
            this.paymentGatewayConfig = paymentGatewayConfig.Value;
            this.oidcConfig = oidcConfig.Value;
            this.trustServicesConfig = trustServicesConfig.Value;
            this.validationStampConfig = validationStampConfig.Value;
            this.scannerOptions = scannerOptions.Value;
            this.electronicSignatureConfig = electronicSignatureConfig.Value;
            this.supportChatConfig = supportChatConfig.Value;
            this.envelopesConfig = envelopesConfig.Value;
            this.emailConfig = emailConfig.Value;
            this.telrivikConfig = telrivikConfig.Value;
            this.advancedSearchConfig = advancedSearchConfig.Value;
            this.identifierScopeConfig = identifierScopeConfig;
            this.documentAccessValidationConfig = documentAccessValidationConfig.Value;
            this.contactConfig = contactConfig;
            this.pdfConfig = pdfConfig.Value;
            this.documentDownloadConfig = documentDownloadConfig.Value;
        }

        /// <summary>
        /// Retorna as informações para popular o layout agrupadas.
        /// </summary>
        [HttpGet]
        public async Task<Api.Settings.AppConfigurationModel> Get()
        {
            // A new model is filled on every call, so no section carries over between requests.
            var res = new Api.Settings.AppConfigurationModel();
            // The only awaited step. The rest of Get is synchronous conversion.
            res.GeneralSettings = await settingService.GetGeneralSettingsAsync();
            res.DocumentTypesConfig = mc.ToModel(documentTypesConfig);
            res.ElectronicSignatureConfig = mc.ToModel(electronicSignatureConfig);
            // Merges five sources into one section: the app and Spa engine general configs, the
            // OIDC config, the Zoom Enabled flag and the email EnableUnsubscribe flag.
            res.AppGeneralConfig = mc.ToModel(appGeneralConfig, oidcConfig, zoomConfig.Enabled, emailConfig.EnableUnsubscribe, generalConfig);
            res.VisualRepresentationConfig = mc.ToModel(visualRepresentationConfig);
            // The converter receives hsmService alongside the config, so this section can depend
            // on the service as well as on static settings.
            res.HsmConfig = mc.ToModel(hsmConfig, hsmService);
            res.NotarizeConfig = mc.ToModel(notarizeConfig);
            // Amplia is reported together with ampliaService.IsConfigured, which is read on each
            // request.
            res.AmpliaConfig = mc.ToModel(ampliaConfig, ampliaService.IsConfigured);
            res.ScannerOptions = mc.ToModel(scannerOptions);
            res.SupportChatConfig = mc.ToModel(supportChatConfig);
            res.ValidationStampConfig = mc.ToModel(validationStampConfig);
            res.TspConfig = mc.ToModel(trustServicesConfig);
            res.CscConfig = mc.ToModel(cscConfig);
            res.PaymentGatewayConfig = mc.ToModel(paymentGatewayConfig);
            // Iugu details are sent only when Iugu is the selected gateway. With any other gateway
            // this section is null, even if Iugu options are bound.
            res.IuguConfig = paymentGatewayConfig.Gateway == Api.PaymentGatewayTypes.Iugu ? mc.ToModel(iuguConfig) : null;
            res.ReceiptConfig = mc.ToModel(receiptConfig);
            res.BatchesConfig = mc.ToModel(batchesConfig);
            res.EnvelopesConfig = mc.ToModel(envelopesConfig);
            res.PrinterFriendlyConfig = mc.ToModel(printerFriendlyConfig);
            // The theme comes from the provider's Value at request time, not from a stored options
            // snapshot.
            res.ThemeConfig = mc.ToModel(theme.Value);
            res.BillingConfig = mc.ToModel(billingConfig);
            res.ReminderConfig = mc.ToModel(reminderConfig);
            res.GoogleTagManagerConfig = mc.ToModel(googleTagManagerConfig);
            res.AccessControlConfig = mc.ToModel(accessControlConfig);
            res.TimestamperConfig = mc.ToModel(timestamperConfig);
            res.CloudSignatureSessionConfig = mc.ToModel(cloudSignatureSessionConfig);
            res.SignatureTypesConfig = mc.ToModel(signatureTypesConfig);
            // Date and time settings come from the default CultureInfo that the extension method
            // derives from the Spa engine general config.
            res.DateTimeConfig = mc.ToModel(Spa.Engine.Configuration.GeneralConfigExtensions.GetDefaultCultureInfo(generalConfig));
            res.WhatsappConfig = mc.ToModel(whatsappConfig.Value);
            res.IdentifierScopeConfig = mc.ToModel(identifierScopeConfig.Value);
            res.TelrivikConfig = mc.ToModel(telrivikConfig);
            res.DocumentAccessValidationConfig = mc.ToModel(documentAccessValidationConfig);
            res.ContactConfig = mc.ToModel(contactConfig.Value);
            // Advanced search receives the inverse of the contact Disabled flag. Disabled true
            // passes false, and Disabled false passes true.
            res.AdvancedSearchConfig = mc.ToModel(advancedSearchConfig, !contactConfig.Value.Disabled);
            res.PdfConfig = mc.ToModel(pdfConfig);
            res.DocumentDownloadConfig = mc.ToModel(documentDownloadConfig);

            // IuguConfig is the only section Get itself may set to null. Every other section holds
            // whatever ModelConverter returned.
            return res;
        }
    }
}
