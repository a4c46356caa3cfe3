/*
 * Serves one anonymous GET that gathers the site's bound option sections and a few services into a
 * single ClientConfiguration for the browser client. It reads the Value of each options object.
 * Most sections pass through ModelConverter overloads that turn server-side config into client
 * models, while flags are copied directly. The SAF and OTP sections are filtered or shaped before
 * being sent. Nothing is written or stored by this controller.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Configuration;
using Melsano.AmpliaRegNg.Api.Settings;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Controllers;

/// <summary>
/// AllowAnonymous at class level means the response is available without sign-in, so every value
/// placed in ClientConfiguration is readable by any caller of the route.
/// </summary>
[ApiController]
[AllowAnonymous]
[Route("api/app-configuration")]
public class AppConfigurationController(
    IOptions<OrderConfig> orderConfig,
    IOptions<AppGeneralConfig> appGeneralConfig,
    IOptions<JitsiConfig> jitsiConfig,
    ModelConverter mc,
    IOptions<MapsConfig> mapsConfig,
    IFlavourService flavourService,
    IOptions<CertificateTypeConfig> certificateTypeConfig,
    ISystemInfoProvider systemInfoProvider,
    HolderFileTypeService holderFileTypeService,
    IOptions<RfbQueryConfig> rfbQueryConfig,
    IOptions<HolderFileTypesConfig> holderFileTypesConfig,
    IDocumentGenerator documentGenerator,
    IOptions<CertificateFormatConfig> certificateFormatConfig,
    KeyMediaTypeService keyMediaTypeService,
    SafCache safCache,
    IOptions<SafConfig> safConfig,
    IOptions<Melsano.Audit.Client.AuditOptions> auditOptions,
    IOptions<AuditConfig> auditConfig,
    IOptions<NorletraBioServiceConfig> norletraBioServiceConfig,
    IOptions<VideoIdentificationConfig> videoIdentificationConfig,
    OtpConfigProvider otpConfigProvider,
    IOptions<GeolocationConfig> geolocationConfig,
    IOptions<TelreToWidgetConfig> telreToWidgetConfig,
    IOptions<PublicContactConfig> publicContactConfig,
    IOptions<AcertpixConfig> acertpixConfig,
    IOptions<AlertConfig> alertConfig
) : Controller {
    /// <summary>
    /// Injected dependencies are kept as readonly fields, and the controller holds no mutable state
    /// between calls.
    /// </summary>
    private readonly IOptions<OrderConfig> orderConfig = orderConfig;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig = appGeneralConfig;
    private readonly IOptions<JitsiConfig> jitsiConfig = jitsiConfig;
    private readonly ModelConverter mc = mc;
    private readonly IOptions<MapsConfig> mapsConfig = mapsConfig;
    private readonly IFlavourService flavourService = flavourService;
    private readonly IOptions<CertificateTypeConfig> certificateTypeConfig = certificateTypeConfig;
    private readonly ISystemInfoProvider systemInfoProvider = systemInfoProvider;
    private readonly HolderFileTypeService holderFileTypeService = holderFileTypeService;
    private readonly IOptions<RfbQueryConfig> rfbQueryConfig = rfbQueryConfig;
    private readonly IOptions<HolderFileTypesConfig> holderFileTypesConfig = holderFileTypesConfig;
    private readonly IDocumentGenerator documentGenerator = documentGenerator;
    private readonly IOptions<CertificateFormatConfig> certificateFormatConfig = certificateFormatConfig;
    private readonly KeyMediaTypeService keyMediaTypeService = keyMediaTypeService;
    private readonly SafCache safCache = safCache;
    private readonly IOptions<SafConfig> safConfig = safConfig;
    private readonly IOptions<Melsano.Audit.Client.AuditOptions> auditOptions = auditOptions;
    private readonly IOptions<AuditConfig> auditConfig = auditConfig;
    private readonly IOptions<NorletraBioServiceConfig> norletraBioServiceConfig = norletraBioServiceConfig;
    private readonly IOptions<VideoIdentificationConfig> videoIdentificationConfig = videoIdentificationConfig;
    private readonly OtpConfigProvider otpConfigProvider = otpConfigProvider;
    private readonly IOptions<GeolocationConfig> geolocationConfig = geolocationConfig;
    private readonly IOptions<TelreToWidgetConfig> telreToWidgetConfig = telreToWidgetConfig;
    private readonly IOptions<PublicContactConfig> publicContactConfig = publicContactConfig;
    private readonly IOptions<AcertpixConfig> acertpixConfig = acertpixConfig;
    private readonly IOptions<AlertConfig> alertConfig = alertConfig;

    /// <summary>
    /// Each call builds a fresh ClientConfiguration. SessionTimeout and SessionTimeoutWarning are
    /// sent as their TotalSeconds, so a 20-minute timeout reaches the client as 1200 and a
    /// 90-second warning as 90.
    /// </summary>
    [HttpGet]
    public ClientConfiguration Get() {
        // Flavour is read once and used twice: it is sent as is, and it is given to
        // Util.GetValuesForFlavours to select the RegistrationAgentStatus values for that flavour.
        var fvl = appGeneralConfig.Value.Flavour;
        // Certificate formats come from their own section but are handed to the order config
        // conversion. The enabled holder file types, RFB query settings and holder file type
        // settings go with them, and all of them shape the single OrderConfig model.
        var certificateFormats = certificateFormatConfig.Value.CertificateFormats;

        // FeatureTypes is null when SAF is disabled. When SAF is enabled, it is the cached feature
        // types mapped through ModelConverter, or an empty list if the cache has none, so disabled
        // and empty stay distinct. OtpConfig keeps only entries whose key parses as an OtpPurposes
        // value other than Other, so keys Other and an unknown name such as Foo are dropped. The
        // second parse with Enum.Parse cannot fail because TryParse already passed.
        // AddressLookupEnabled is true only when IsAzureConfigured returns true.
        return new ClientConfiguration {
            OrderConfig = mc.ToModel(orderConfig.Value, certificateFormats, holderFileTypeService.EnabledHolderFileTypes, rfbQueryConfig.Value, holderFileTypesConfig.Value),
            Flavour = fvl,
            FlavourConfig = new FlavourConfigModel {
                Labels = flavourService.Labels,
                RegistrationAgentStatus = Site.Classes.Util.GetValuesForFlavours<RegistrationAgentStatus>(fvl),
                States = flavourService.States.Values.ToList()
            },
            HidePoweredBy = appGeneralConfig.Value.HidePoweredBy,
            AcceptedCryptoDeviceProviders = appGeneralConfig.Value.GetAcceptedCryptoDeviceProviderList(),
            DeviceAuthenticationCertificatePolicy = appGeneralConfig.Value
                .DeviceAuthenticationCertificatePolicy,
            SessionTimeoutSeconds = appGeneralConfig.Value.SessionTimeout.TotalSeconds,
            SessionTimeoutWarningSeconds = appGeneralConfig.Value.SessionTimeoutWarning.TotalSeconds,
            AddressLookupEnabled = mapsConfig.Value.IsAzureConfigured(),
            SiteVersion = systemInfoProvider.GetSystemInfo().ProductVersion,
            CertificateType = mc.ToModel(certificateTypeConfig.Value),
            VideoConference = mc.ToModel(jitsiConfig.Value),
            VideoIdentification = mc.ToModel(videoIdentificationConfig.Value),
            AuditTrailEnabled = documentGenerator.AuditTrailSupported,
            EnabledKeyMediaTypes = keyMediaTypeService.GetEnabledKeyMediaTypes(),
            SafConfig = new SafConfigModel
            {
                Enabled = safConfig.Value.Enabled,
                FeatureTypes = safConfig.Value.Enabled
                    ? safCache.Cache.FeatureTypes?.ConvertAll(mc.ToModel) ?? []
                    : null
            },
            AuditConfig = mc.ToModel(auditOptions.Value, auditConfig.Value),
            AgentBiometricsEnabled = norletraBioServiceConfig.Value.AgentBiometricsEnabled,
            AgentCertificateEnabled = appGeneralConfig.Value.AgentCertificateEnabled,
            OnlineIssuanceEnabled = appGeneralConfig.Value.OnlineIssuanceEnabled,
            OtpConfig = otpConfigProvider.GetAll()
                .Where(o => Enum.TryParse<OtpPurposes>(o.Key, out var purpose) && purpose != OtpPurposes.Other)
                .Select(o => mc.ToModel(Enum.Parse<OtpPurposes>(o.Key), o.Value))
                .ToList(),
            Geolocation = mc.ToModel(geolocationConfig.Value),
            TelreToWidget = mc.ToModel(telreToWidgetConfig.Value),
            ConfirmationRequireManualDocumentValidationEnabled = acertpixConfig.Value.DocumentoscopiaLite.IsConfigured(),
            AutomaticallyFillIcaoWarningsWhenLivenessSucceded = appGeneralConfig.Value
                .AutomaticallyFillIcaoWarningsWhenLivenessSucceded,
            CACertificateChainEnabled = appGeneralConfig.Value.CACertificateChainEnabled,
            UseApprovalDateAsIssuedDateOnReports = appGeneralConfig.Value.UseApprovalDateAsIssuedDateOnReports,
            EnableHolderDeviceLookup = appGeneralConfig.Value.EnableHolderDeviceLookup,
            PublicContactConfig = mc.ToModel(publicContactConfig.Value),
            AlertConfig = mc.ToModel(alertConfig.Value),
            EnableRegistrationAgentRegulation = appGeneralConfig.Value.EnableRegistrationAgentRegulation,
            EnablePep = appGeneralConfig.Value.EnablePep
        };
    }
}
