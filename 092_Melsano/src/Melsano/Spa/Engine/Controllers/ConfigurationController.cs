/*
 * Serves the settings a single-page client needs in order to start. One anonymous GET returns a
 * ClientConfig assembled from many configuration sections, and a second action returns the active
 * theme's CSS. The constructor reads most option objects once and keeps their values in fields, so
 * Get mostly copies values. Two parts are read on each call: the captcha settings, through a
 * per-request snapshot, and the OIDC signing keys, fetched through the JWT bearer configuration
 * manager when LoadJwks is set. Get builds the whole object first and only then may attach the
 * keys, so the key list stays unset when loading is off.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Configuration;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// This attribute covers both actions, so any caller, signed in or not, receives everything placed
/// in ClientConfig and the theme CSS. Of the many type parameters, only TParentIntegrationHelper
/// and TBlobStorageFolders appear in fields; the rest appear only in the constraints.
/// </summary>
[AllowAnonymous]
[Route("api/configuration")]
public class ConfigurationController<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders
    > : Controller
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // Supplies the site name, theme, upload limits, root-authentication flag and user discovery
    // policy that Get copies out.
    private readonly GeneralConfig generalConfig;
    private readonly OidcConfig oidcConfig;
    private readonly JwtBearerOptions jwtOptions;
    private readonly EmailConfig emailConfig;
    private readonly PkiSuiteConfig pkiSuiteConfig;
    private readonly LabelsConfig labelsConfig;
    // Provides the parent integration flag, the parent name and the public URL for Get.
    private readonly ParentConfig parentConfig;
    private readonly ApplicationInsightsServiceOptions appInsightsConfig;
    private readonly FaroConfig faroConfig;
    private readonly GoogleAnalyticsConfig googleAnalyticsConfig;
    // Only PublicUploadEnabled is read from these options.
    private readonly MelsanoSpaOptions spaOptions;
    private readonly BindingsConfig bindingsConfig;
    private readonly TParentIntegrationHelper parentIntegrationHelper;
    // Produces the CSS string that ThemeCss encodes as UTF-8 and returns as text/css. That action
    // carries a ResponseCache of 600 seconds, so clients and proxies may keep serving an older
    // theme for up to ten minutes after it changes.
    private readonly IThemeProvider themeProvider;
    // Only SegmentLength is read from the storage. It is sent to the client as
    // UploadSegmentLength, alongside the SegmentedUploadThreshold computed in Get.
    private readonly IBlobStorage<TBlobStorageFolders> blobStorage;
    // Kept as the snapshot wrapper instead of its value, so Get reads the captcha settings bound
    // for the current request scope. When captcha is disabled, Get sends Enabled as false and sets
    // Provider and SiteKey to null, so those two values are not sent.
    private readonly IOptionsSnapshot<CaptchaOptions> captchaOptions;
    private readonly ILogger<ConfigurationController<
        TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders
        >> logger;
    // Used only for the product name and version that fill gaps in the Faro app identification.
    private readonly ISystemInfoProvider systemInfoProvider;

    // All dependencies arrive by injection. The JWT bearer options come from an IOptionsMonitor by
    // name, because bearer options are registered per authentication scheme rather than as a
    // single instance.
    public ConfigurationController(
        IOptions<GeneralConfig> generalConfig,
        IOptions<OidcConfig> oidcConfig,
        IOptions<EmailConfig> emailConfigAccessor,
        IOptions<PkiSuiteConfig> pkiSuiteConfig,
        IOptionsMonitor<JwtBearerOptions> monitor,
        IOptions<LabelsConfig> labelsConfig,
        IOptions<ParentConfig> parentConfigAccessor,
        IOptions<ApplicationInsightsServiceOptions> appInsightsConfig,
        IOptions<FaroConfig> faroConfig,
        IOptions<GoogleAnalyticsConfig> googleAnalyticsConfig,
        IOptions<MelsanoSpaOptions> spaOptions,
        IOptions<BindingsConfig> bindingsConfig,
        TParentIntegrationHelper parentIntegrationHelper,
        IThemeProvider themeProvider,
        IBlobStorage<TBlobStorageFolders> blobStorage,
        IOptionsSnapshot<CaptchaOptions> captchaOptions,
        ILogger<ConfigurationController<
            TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
            TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders
            >> logger,
        ISystemInfoProvider systemInfoProvider)
    {
        // Each IOptions value is read once here, and this instance keeps using the values taken at
        // construction.
        this.generalConfig = generalConfig.Value;
        this.oidcConfig = oidcConfig.Value;
        // Takes the JwtBearerOptions instance registered under this exact scheme name; its
        // ConfigurationManager is what Get uses to load signing keys. The name must match the one
        // used when the bearer scheme was set up, or these options will not carry that scheme's
        // settings.
        jwtOptions = monitor.Get("BearerIdentityServerAuthenticationJwt");
        emailConfig = emailConfigAccessor.Value;
        this.pkiSuiteConfig = pkiSuiteConfig.Value;
        this.labelsConfig = labelsConfig.Value;
        parentConfig = parentConfigAccessor.Value;
        this.appInsightsConfig = appInsightsConfig.Value;
        this.faroConfig = faroConfig.Value;
        this.spaOptions = spaOptions.Value;
        this.bindingsConfig = bindingsConfig.Value;
        this.parentIntegrationHelper = parentIntegrationHelper;
        this.themeProvider = themeProvider;
        this.blobStorage = blobStorage;
        this.captchaOptions = captchaOptions;
        this.googleAnalyticsConfig = googleAnalyticsConfig.Value;
        this.logger = logger;
        this.systemInfoProvider = systemInfoProvider;
    }

    /// <summary>
    /// Gets the client configuration
    /// </summary>
    [HttpGet]
    public async Task<ClientConfig> Get()
    {
        // Only the Faro app identification reads this. Name falls back from faroConfig.App.Name to
        // the site name and then to the product name. Version falls back to the product version,
        // and Environment defaults to the literal "production". When App itself is null, all three
        // take their fallbacks.
        var sysInfo = systemInfoProvider.GetSystemInfo();

        // Built in one initializer from the stored options. Settings are copied without checks, so
        // an unset one reaches the client as null or as its type's default. ParentUrl and CdnUrl
        // become null when their helper methods return no URI. SegmentedUploadThreshold converts
        // megabytes to bytes: a threshold of 4 becomes 4 * 1024 * 1024 = 4,194,304. The unchecked
        // cast raises no OverflowException, so a threshold too large for an int is not reported.
        var res = new ClientConfig
        {
            Oidc = new ClientOidcConfig
            {
                Enabled = oidcConfig.Enabled,
                Authority = oidcConfig.Authority,
                ApiName = oidcConfig.ApiName,
                ClientId = oidcConfig.ClientAppId,
                AudienceParamName = oidcConfig.AudienceParamName,
                SkipIssuerCheck = oidcConfig.SkipIssuerCheck,
                StrictDiscoveryDocumentValidation = oidcConfig.StrictDiscoveryDocumentValidation,
                CustomScopes = oidcConfig.CustomScopes,
                NameClaim = oidcConfig.NameClaim,
                EmailAddressClaim = oidcConfig.EmailAddressClaim,
                CpfClaim = oidcConfig.CpfClaim,

                RequireHttps = oidcConfig.RequireHttps,
                RedirectUri = oidcConfig.RedirectUri,
                PostLogoutRedirectUri = oidcConfig.PostLogoutRedirectUri,
                SessionCheckEnabled = oidcConfig.SessionCheckEnabled,
                Culture = oidcConfig.Culture
            },
            RootAuthenticationEnabled = generalConfig.RootAuthenticationEnabled,
            PublicUploadEnabled = spaOptions.PublicUploadEnabled,
            SubscriptionHeader = "X-Subscription",
            SubscriptionRoot = EngineConstants.SubscriptionSpecifierRoot,
            SubscriptionNoFilter = Guid.Empty,
            EmailEnabled = emailConfig.Enabled,
            SiteName = generalConfig.SiteName,
            WebPki = new WebPkiConfig
            {
                License = pkiSuiteConfig.WebLicense,
                Brand = pkiSuiteConfig.WebBrand
            },
            MaxFileSizeLong = generalConfig.MaxFileSize,
            MaxFilenameSize = generalConfig.MaxFilenameSize,
            MaxShowingSubscriptions = EngineConstants.MaxShowingSubscriptions,
            Labels = new ClientLabelsConfig
            {
                Subscription = labelsConfig.Subscription,
                TheSubscription = labelsConfig.TheSubscription,
                Subscriptions = labelsConfig.Subscriptions,
                AllSubscriptions = labelsConfig.AllSubscriptions,
                SubscriptionGender = labelsConfig.SubscriptionGender,
            },
            HasParentIntegration = parentConfig.Enabled,
            ParentUrl = parentConfig.GetPublicUrl()?.AbsoluteUri,
            ParentName = parentConfig.ParentName,
            AppInsightsConnectionString = appInsightsConfig.ConnectionString,
            GoogleAnalyticsTrackingId = googleAnalyticsConfig.TrackingId,
            Theme = generalConfig.Theme,
            SegmentedUploadThreshold = unchecked((int)(generalConfig.SegmentedUploadThresholdMB * 1024 * 1024)),
            UploadSegmentLength = blobStorage.SegmentLength,
            Captcha = new CaptchaConfigModel
            {
                Enabled = captchaOptions.Value.Enabled,
                Provider = captchaOptions.Value.Enabled ? captchaOptions.Value.Provider : null,
                SiteKey = captchaOptions.Value.Enabled ? captchaOptions.Value.SiteKey : null
            },
            CdnUrl = bindingsConfig.GetCdnUri(UriKind.Absolute)?.AbsoluteUri,
            Faro = new ClientFaroConfig
            {
                Enabled = faroConfig.Enabled,
                App = new ClientFaroAppIdentification
                {
                    Name = faroConfig.App?.Name ?? generalConfig.SiteName ?? sysInfo.ProductName,
                    Version = faroConfig.App?.Version ?? sysInfo.ProductVersion,
                    Environment = faroConfig.App?.Environment ?? "production"
                },
                Url = faroConfig.Url,
                ApiKey = faroConfig.ApiKey,
                IgnoreUrls = faroConfig.IgnoreUrls,
                SamplingRate = faroConfig.SamplingRate,
                PropagateTraceHeadersCorsUrls = faroConfig.PropagateTraceHeadersCorsUrls
            },
            UserDiscoveryPolicy = generalConfig.UserDiscoveryPolicy
        };

        // When this flag is set, the signing keys published by the OIDC provider are copied into
        // the response; otherwise Jwks keeps the model's default.
        if (oidcConfig.LoadJwks)
        {
            // Goes through the JWT bearer ConfigurationManager, which may return a cached
            // discovery document or fetch it. Passing CancellationToken.None means an aborted
            // request does not cancel the fetch. Any exception from the fetch is not caught here,
            // so the whole Get call fails with it.
            var keys = (await jwtOptions.ConfigurationManager.GetConfigurationAsync(CancellationToken.None)).JsonWebKeySet.Keys;
            // Copies only the listed JWK fields for each key: E and N are the RSA exponent and
            // modulus, X5c the certificate chain and X5t its thumbprint. Other JsonWebKey
            // properties are dropped, and ToList builds the list before the response is
            // serialized.
            res.Oidc.Jwks = keys.Select(k => new JwkModel
            {
                E = k.E,
                Kid = k.Kid,
                Kty = k.Kty,
                N = k.N,
                Use = k.Use,
                X5c = k.X5c,
                X5t = k.X5t
            }).ToList();
        };

        return res;
    }

    /// <summary>
    /// Compiled CSS for the active theme
    /// </summary>
    [HttpGet("css"), ResponseCache(Duration = 600)]
    public IActionResult ThemeCss() => File(Encoding.UTF8.GetBytes(themeProvider.GetThemeCss()), "text/css");
}
