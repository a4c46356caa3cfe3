/*
 * Builds the HTTP security-header policy sets (mostly Content Security Policy) that the engine
 * applies, choosing one set by name. The parameterless Configure and the empty name both lead to
 * the default set. Each named set gets its own protected virtual method, so a subclass can
 * override a single set. Several sets call each other: FileResult builds on DownloadResult, and
 * the default set calls the captcha and Faro helpers. Configuration values are read when a set is
 * configured, not when the constructor runs.
 */
using Melsano.Commons.SecurityHeaders.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Security;

public class EngineHeaderPolicySetConfigurator(
        IOptions<GeneralConfig> generalConfig,
        IOptionsSnapshot<CaptchaOptions> captchaOptions,
        IOptions<OidcConfig> oidcConfig,
        IOptions<GoogleAnalyticsConfig> googleAnalyticsConfig,
        IOptions<BindingsConfig> bindingsConfig,
        IOptions<MelsanoSpaOptions> spaOptions,
        IOptions<FaroConfig> faroConfig
        )
    : IConfigureNamedOptions<HeaderPolicySetOptions>
{

    protected readonly IOptions<GeneralConfig> GeneralConfig = generalConfig;
    protected readonly IOptionsSnapshot<CaptchaOptions> CaptchaOptions = captchaOptions;
    protected readonly IOptions<OidcConfig> OidcConfig = oidcConfig;
    protected readonly IOptions<GoogleAnalyticsConfig> GoogleAnalyticsConfig = googleAnalyticsConfig;
    protected readonly IOptions<BindingsConfig> BindingsConfig = bindingsConfig;
    protected readonly IOptions<MelsanoSpaOptions> SpaOptions = spaOptions;
    public IOptions<FaroConfig> FaroConfig { get; set; } = faroConfig;

    /// <summary>
    /// The unnamed overload is routed to the empty name, so it produces the same result as
    /// configuring the default set.
    /// </summary>
    public void Configure(HeaderPolicySetOptions options) => Configure("", options);
    
    public virtual void Configure(string policySetName, HeaderPolicySetOptions options)
    {
        // When no case matches, this class leaves the options unchanged.
        switch (policySetName)
        {
            case "":
                ConfigureDefault(options);
                break;
            case "FileResult":
                ConfigureFileResult(options);
                break;
            case "DownloadResult":
                ConfigureDownloadResult(options);
                break;
            case "HangfireDashboard":
                ConfigureHangfireDashboard(options);
                break;
            case "SilentRefresh":
                ConfigureSilentRefresh(options);
                break;
            case "SwaggerUI":
                ConfigureSwaggerUI(options);
                break;
            case "Faro":
                ConfigureFaro(options);
                break;
        }
    }

    protected virtual void ConfigureHangfireDashboard(HeaderPolicySetOptions options)
    {
        options.Csp.GeneralSrc.Self();
        options.Csp.ImgSrc.Data();
        options.Csp.StyleSrc.WithHash256("z7zcnw/4WalZqx+PrNaRnoeLz/G9WXuFqV1WCJ129sg=");  // unsafe-inline style
    }

    protected virtual void ConfigureDefault(HeaderPolicySetOptions options)
    {
        // The Strict baseline is applied first, and each feature below then adds its own sources
        // on top of it.
        options.Strict();
        options.AddAngularMinimal();
        // The identity provider's sources are added only when OIDC is enabled, and its Authority
        // is passed in for them.
        if (OidcConfig.Value.Enabled)
            options.AddGrantId(OidcConfig.Value.Authority);
        // When the tracking id is null or empty, no analytics sources are added.
        if (!string.IsNullOrEmpty(GoogleAnalyticsConfig.Value.TrackingId))
            options.AddGoogleAnalytics();
        ConfigureCaptcha(options);
        // Configure HSTS only if a known, hardcoded port is used. Otherwise, malicious https sites could block all
        // local http access within a browser session due to HSTS information stored in the HTTP client
        if (BindingsConfig.Value is { HttpsMode: HttpsModes.Strict, SslPort: 443 })
            options.StrictTransportSecurity.SetStrictTransportSecurity();
        // The default set includes Faro only when it is enabled, while the named "Faro" set adds
        // it without this check.
        if (FaroConfig.Value.Enabled)
            ConfigureFaro(options);
    }



    /// <summary>
    /// CaptchaOptions is an IOptionsSnapshot, so its value is read per scope. When captcha is
    /// disabled, nothing is added. A provider outside the three cases throws
    /// NotImplementedException, which aborts configuration of the default set.
    /// </summary>
    protected virtual void ConfigureCaptcha(HeaderPolicySetOptions options)
    {
        var captchaOptions = CaptchaOptions.Value;
        if (!captchaOptions.Enabled)
            return;
        switch (captchaOptions.Provider)
        {
            case Api.CaptchaProviders.Recaptcha:
                options.AddRecaptcha();
                break;
            case Api.CaptchaProviders.HCaptcha:
                options.AddHCaptcha();
                break;
            case Api.CaptchaProviders.Turnstile:
                options.AddTurnstile();
                break;
            default:
                throw new NotImplementedException();
        }
    }

    protected virtual void ConfigureDownloadResult(HeaderPolicySetOptions options)
    {
        options.Strict();
        // The CSP denies all default sources, base URIs and form targets, so a downloaded document
        // can load or submit nothing.
        options.Csp.DefaultSrc.None();
        options.Csp.BaseUri.None();
        options.Csp.FormAction.None();

        // Options below if .cdn() is called on file export model. I'm not sure if allowing frame ancestors is good security, but it is
        // necessary for Safari to work with .cdn().
        options.Csp.FrameAncestors.Self();
        if (BindingsConfig.Value.HasCdn())
            options.Csp.FrameAncestors.From(GeneralConfig.Value.GetSiteUri().Authority);
    }

    protected virtual void ConfigureFileResult(HeaderPolicySetOptions options)
    {
        // The download rules are applied first, and the CSP sandbox is then added on top of them.
        ConfigureDownloadResult(options);
        options.Csp.Sandbox.Enable();
    }

    protected virtual void ConfigureSilentRefresh(HeaderPolicySetOptions options)
    {
        options.Csp.DefaultSrc.None();
        // Scripts may run only if they match this single hash. FrameAncestors Self lets only
        // same-origin pages embed this response.
        options.Csp.ScriptSrc.WithHash256("zfCaPiQt0PpDmbg8k/gwvylWR5P/qhMxHeYx0xq3DKw=");
        options.Csp.FrameAncestors.Self();
    }

    protected virtual void ConfigureSwaggerUI(HeaderPolicySetOptions options)
    {
        options.Strict();
        options.Csp.GeneralSrc.Self();
        options.Csp.ImgSrc.Data();
    }

    protected virtual void ConfigureFaro(HeaderPolicySetOptions options)
    {
        // Faro's configured Url is added to connect-src, so the browser may send requests to that
        // endpoint.
        options.Csp.ConnectSrc.From(FaroConfig.Value.Url);
    }
}
