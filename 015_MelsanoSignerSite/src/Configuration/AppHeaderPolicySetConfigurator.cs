/*
 * Adds the site's Content Security Policy and Permissions Policy sources to the default, unnamed
 * HeaderPolicySetOptions when the options system builds it. A fixed set of font, postal lookup,
 * payment script and image sources is always allowed. Other sources are added only when their
 * settings are present: the TelreTo endpoint, notary theme assets, a tag manager Id, an HSM image
 * URL, and blob workers in development. Named policy sets are left unchanged.
 */
using Melsano.Commons.SecurityHeaders.Configuration;
using Melsano.TelreTo.Client;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using System.Linq;

namespace Melsano.Signer.Site.Configuration;

public class AppHeaderPolicySetConfigurator(
    IOptions<GeneralConfig> generalConfig,
    IOptions<OidcConfig> oidcConfig,
    IOptions<GoogleAnalyticsConfig> googleAnalyticsConfig,
    IOptions<BindingsConfig> bindingsConfig,
    IOptions<MelsanoSpaOptions> spaOptions,
    IOptions<NotarizeConfig> notarizeConfig,
    IOptions<TelreToOptions> telreToOptions,
    IOptions<HsmConfig> hsmConfig,
    IOptions<GoogleTagManagerConfig> googleTagManagerConfig,
    IHostEnvironment hostEnvironment
) : IConfigureNamedOptions<HeaderPolicySetOptions>
{
    /// <summary>
    /// Tag manager origins are split by directive, so scripts, connections and images each allow
    /// only the hosts they need.
    /// </summary>
    private static readonly string[] tagManagerScriptUrls = [
        "https://www.googletagmanager.com",
        "https://www.clarity.ms",
        "https://scripts.clarity.ms"
    ];

    private static readonly string[] tagManagerConnectUrls = [
        "https://www.googletagmanager.com",
        "https://www.google-analytics.com",
        "https://analytics.google.com",
        "https://*.analytics.google.com",
        "https://*.clarity.ms"
    ];

    private static readonly string[] tagManagerImageUrls = [
        "https://www.googletagmanager.com",
        "https://www.google-analytics.com",
        "https://*.clarity.ms"
    ];

    private const string iuguJsUrl = "https://js.iugu.com";
    private const string iuguApiUrl = "https://api.iugu.com";
    private const string ViaCepUrl = "https://viacep.com.br";
    private const string phoneCountryImageUrl = "https://www.gstatic.com/firebasejs/ui/";

    protected readonly IOptions<GeneralConfig> GeneralConfig = generalConfig;
    protected readonly IOptions<OidcConfig> OidcConfig = oidcConfig;
    protected readonly IOptions<GoogleAnalyticsConfig> GoogleAnalyticsConfig = googleAnalyticsConfig;
    protected readonly IOptions<BindingsConfig> BindingsConfig = bindingsConfig;
    protected readonly IOptions<MelsanoSpaOptions> SpaOptions = spaOptions;
    protected readonly IOptions<TelreToOptions> TelreToOptions = telreToOptions;

    /// <summary>
    /// These settings and the environment are read once, when the object is built; the values in
    /// effect then are used for every Configure call.
    /// </summary>
    private readonly HsmConfig hsmConfig = hsmConfig.Value;
    private readonly NotarizeConfig notarizeConfig = notarizeConfig.Value;
    private readonly GoogleTagManagerConfig googleTagManagerConfig = googleTagManagerConfig.Value;
    private readonly IHostEnvironment hostEnvironment = hostEnvironment;

    /// <summary>
    /// Passes an empty name, so both entry points go through the same name check.
    /// </summary>
    public void Configure(HeaderPolicySetOptions options)
    {
        Configure("", options);
    }

    public void Configure(string policySetName, HeaderPolicySetOptions options)
    {
        // Only the default policy set is configured; any named set returns untouched.
        if (policySetName != "")
        {
            return;
        }

        options.Csp.BaseUri.Self();
        options.AddGoogleFonts();
        options.Csp.ConnectSrc.From(ViaCepUrl);
        options.Csp.ScriptSrc.From(iuguJsUrl);
        options.Csp.ScriptSrc.From(iuguApiUrl);
        options.Csp.ConnectSrc.From(iuguApiUrl);
        options.Csp.StyleSrc.UnsafeInline();
        options.Csp.ImgSrc.Data();
        options.Csp.ImgSrc.From("https://cdn.vendor.example/img/psc/");
        options.Csp.ImgSrc.From(phoneCountryImageUrl);
        options.PermissionsPolicy.Geolocation.Self();
        options.PermissionsPolicy.Camera.Self();
        options.PermissionsPolicy.Fullscreen.Self();
        options.Csp.ImgSrc.Blob();

        // The TelreTo endpoint is shown in a frame, so it gets frame-src and camera, microphone,
        // geolocation and fullscreen permissions. Parsing through Uri throws if the endpoint is
        // not an absolute URI.
        if(!string.IsNullOrEmpty(TelreToOptions.Value.Endpoint))
        {
            var url = new System.Uri(TelreToOptions.Value.Endpoint);
            // Style nonces are turned on only when the TelreTo frame is allowed.
            options.Csp.StyleSrc.WithNonce();
            options.Csp.FrameSrc.From(url.ToString());
            options.PermissionsPolicy.Camera.For(url.ToString());
            options.PermissionsPolicy.Microphone.For(url.ToString());
            options.PermissionsPolicy.Geolocation.For(url.ToString());
            options.PermissionsPolicy.Fullscreen.For(url.ToString());
        }

        // A null Notaries list adds nothing, and notaries without an endpoint are skipped.
        // "theme-assets/" is resolved relative to each endpoint. A base ending in "/api/" keeps
        // that segment, but one ending in "/api" loses it and gives "/theme-assets/" under the
        // host.
        notarizeConfig.Notaries?.Select(n => n.GetEndpointUrl(false))
            .Where(url => url != null)
            .Select(url => new System.Uri(url, "theme-assets/").ToString())
            .ToList()
            .ForEach(url => options.Csp.ImgSrc.From(url));

        // Tag manager hosts are allowed only when an Id is set.
        if (!string.IsNullOrEmpty(googleTagManagerConfig.Id))
        {
            foreach (var url in tagManagerScriptUrls)
                options.Csp.ScriptSrc.From(url);
            foreach (var url in tagManagerConnectUrls)
                options.Csp.ConnectSrc.From(url);
            foreach (var url in tagManagerImageUrls)
                options.Csp.ImgSrc.From(url);
        }

        // The HSM image needs both the enabled flag and a non-empty URL.
        if (hsmConfig.Enabled && !string.IsNullOrEmpty(hsmConfig.ImageUrl))
        {
            options.Csp.ImgSrc.From(hsmConfig.ImageUrl);
        }

        // Blob workers are allowed only in the development environment.
        if (hostEnvironment.IsDevelopment())
        {
            options.Csp.WorkerSrc.Blob();
        }
    }
}
