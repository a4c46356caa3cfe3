/*
 * Adds Content Security Policy and Permissions-Policy rules to the default, unnamed header policy
 * set, based on site configuration. The constructor unwraps the payment gateway, HSM and notarize
 * settings once through .Value and keeps the other options as IOptions wrappers. The unnamed
 * Configure forwards an empty name to the named overload, and only that name gets any rules. Each
 * extra host is allowed only when its feature is configured: the payment gateway, the TelreTo
 * endpoint, notary theme assets and an HSM image.
 */
using Melsano.Commons.SecurityHeaders.Configuration;
using Melsano.Commons.SecurityHeaders.Headers;
using Melsano.TelreTo.Client;
using Melsano.Signer.Api;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using System;
using System.Linq;

namespace Melsano.Signer.Site.Configuration {
    public class AppHeaderPolicySetConfigurator : IConfigureNamedOptions<HeaderPolicySetOptions> {
        protected readonly IOptions<GeneralConfig> GeneralConfig;
        protected readonly IOptions<OidcConfig> OidcConfig;
        protected readonly IOptions<GoogleAnalyticsConfig> GoogleAnalyticsConfig;
        protected readonly IOptions<BindingsConfig> BindingsConfig;
        protected readonly IOptions<Melsano.Spa.Engine.MelsanoSpaOptions> SpaOptions;
        protected readonly IOptions<Melsano.TelreTo.Client.TelreToOptions> TelreToOptions;
        /// <summary>
        /// The two Iugu hosts are allowed only when the configured gateway is Iugu.
        /// </summary>
        private const string iuguJsUrl = "https://js.iugu.com";
        private const string iuguApiUrl = "https://api.iugu.com";
        /// <summary>
        /// Allowed as a connect source whenever any payment gateway is enabled.
        /// </summary>
        private const string ViaCepUrl = "https://viacep.com.br";
        private const string phoneCountryImageUrl = "https://www.gstatic.com/firebasejs/ui/";
        private readonly PaymentGatewayConfig paymentGatewayConfig;
        private readonly HsmConfig hsmConfig;
        private readonly NotarizeConfig notarizeConfig;

        public AppHeaderPolicySetConfigurator(IOptions<GeneralConfig> generalConfig, IOptions<OidcConfig> oidcConfig, IOptions<GoogleAnalyticsConfig> googleAnalyticsConfig, IOptions<BindingsConfig> bindingsConfig, IOptions<Melsano.Spa.Engine.MelsanoSpaOptions> spaOptions, IOptions<PaymentGatewayConfig> paymentGatewayConfig, IOptions<NotarizeConfig> notarizeConfig, IOptions<TelreToOptions> telreToOptions, IOptions<HsmConfig> hsmConfig) {
            GeneralConfig = generalConfig;
            OidcConfig = oidcConfig;
            GoogleAnalyticsConfig = googleAnalyticsConfig;
            BindingsConfig = bindingsConfig;
            SpaOptions = spaOptions;
            this.paymentGatewayConfig = paymentGatewayConfig.Value;
            this.hsmConfig = hsmConfig.Value;
            this.notarizeConfig = notarizeConfig.Value;
            TelreToOptions = telreToOptions;
        }

        /// <summary>
        /// Passing "" sends this call into the default-set branch of the named overload.
        /// </summary>
        public void Configure(HeaderPolicySetOptions options) {
            Configure("", options);
        }

        public void Configure(string policySetName, HeaderPolicySetOptions options) {
            // Policy sets with any other name are left exactly as they came in.
            if(policySetName == "") {
                // Ensures that the base-uri header will block attempts at malicios tag injections that
                // would redirect js calls to other endpoints.
                options.Csp.BaseUri.Self();
                options.AddGoogleFonts();
                // ViaCep is added for every enabled gateway. Iugu also gets script-src for both of
                // its hosts, and connect-src for its API host.
                if(paymentGatewayConfig.Enabled) {
                    options.Csp.ConnectSrc.From(ViaCepUrl);
                    if(paymentGatewayConfig.Gateway == PaymentGatewayTypes.Iugu) {
                        options.Csp.ScriptSrc.From(iuguJsUrl);
                        options.Csp.ScriptSrc.From(iuguApiUrl);
                        options.Csp.ConnectSrc.From(iuguApiUrl);
                    }
                }
                options.Csp.StyleSrc.UnsafeInline();

                options.Csp.ImgSrc.Data();
                options.Csp.ImgSrc.From("https://cdn.vendor-assets.example/img/psc/");
                options.Csp.ImgSrc.From(phoneCountryImageUrl);

                // For use in document validation page
                options.PermissionsPolicy.Geolocation.Self();

                // For web signature
                options.PermissionsPolicy.Camera.Self();

                // For use in fullscreen button in document download and signature angular dialogs
                options.PermissionsPolicy.Fullscreen.Self();

                // For document preview
                options.Csp.ImgSrc.Blob();

                // TelreTo gets framing and device permissions only when an endpoint is set. new
                // Uri throws if the endpoint is not absolute.
                if (!String.IsNullOrEmpty(TelreToOptions.Value.Endpoint)) {
                    // The parsed, normalized URI string is used for frame-src and for all four
                    // device permissions, so every grant covers the same origin. A bare host gains
                    // a trailing slash when it goes through ToString.
                    var TelreToUri = new Uri(TelreToOptions.Value.Endpoint);
                    // For browser extension style
                    options.Csp.StyleSrc.WithNonce();

                    options.Csp.FrameSrc.From(TelreToUri.ToString());
                    options.PermissionsPolicy.Camera.For(TelreToUri.ToString());
                    options.PermissionsPolicy.Microphone.For(TelreToUri.ToString());
                    options.PermissionsPolicy.Geolocation.For(TelreToUri.ToString());
                    options.PermissionsPolicy.Fullscreen.For(TelreToUri.ToString());
                }

                // Notaries with a null endpoint URL are skipped. Each remaining endpoint is
                // resolved against the relative "theme-assets/": an endpoint ending in "/api/"
                // gives "/api/theme-assets/", while one ending in "/api" gives "/theme-assets/".
                if (notarizeConfig.Notaries != null) {
                    notarizeConfig.Notaries
                            .Select(n => n.GetEndpointUrl(false))
                            .Where(url => url != null)
                            .Select(url => new Uri(url, "theme-assets/").ToString())
                            .ToList()
                            .ForEach(url => options.Csp.ImgSrc.From(url));
                }

                // The HSM image source is added only when HSM is enabled and an image URL is set.
                if (hsmConfig.Enabled && !String.IsNullOrEmpty(hsmConfig.ImageUrl)) {
                    options.Csp.ImgSrc.From(hsmConfig.ImageUrl);
                }
            }
        }
    }
}
