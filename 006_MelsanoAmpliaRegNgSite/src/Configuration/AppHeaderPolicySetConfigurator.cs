/*
 * Adds content security and permissions policy entries to the default header policy set, depending
 * on which features the site has configured. The options system calls Configure with the policy
 * set's name. Only the default name, the empty string, gets any changes, so other named sets and a
 * null name pass through untouched. Each feature block appends to the same directives, so several
 * blocks can add to frame-src, camera or microphone on one policy set.
 */
using System;
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using Melsano.Commons.SecurityHeaders.Configuration;
using Melsano.TelreTo.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class AppHeaderPolicySetConfigurator : IConfigureNamedOptions<HeaderPolicySetOptions>
    {
        private readonly IOptions<OrderConfig> orderConfig;
        private readonly IOptions<JitsiConfig> jitsiConfig;
        private readonly IOptions<CertificateFormatConfig> certificateFormatConfig;
        private readonly IOptions<TelreToOptions> telreToOptions;
        private readonly IOptions<NorletraBioServiceConfig> norletraBioServiceConfig;
        private readonly IOptions<VideoIdentificationConfig> videoIdentificationConfig;

        public AppHeaderPolicySetConfigurator(IOptions<OrderConfig> orderConfig, IOptions<JitsiConfig> jitsiConfig, IOptions<CertificateFormatConfig> certificateFormatConfig, IOptions<TelreToOptions> telreToOptions, IOptions<NorletraBioServiceConfig> norletraBioServiceConfig, IOptions<VideoIdentificationConfig> videoIdentificationConfig)
        {
            this.orderConfig = orderConfig;
            this.jitsiConfig = jitsiConfig;
            this.certificateFormatConfig = certificateFormatConfig;
            this.telreToOptions = telreToOptions;
            this.norletraBioServiceConfig = norletraBioServiceConfig;
            this.videoIdentificationConfig = videoIdentificationConfig;
        }

        public void Configure(HeaderPolicySetOptions options)
            => Configure(string.Empty, options);

        /// <summary>
        /// The single-argument overload routes here with the empty name, which is the same value
        /// the options system uses for unnamed options.
        /// </summary>
        public void Configure(string? policySetName, HeaderPolicySetOptions options)
        {
            if (policySetName == string.Empty)
            {
                options.AddGoogleFonts();

                options.PermissionsPolicy.Camera.Self();
                options.PermissionsPolicy.Microphone.Self();
                options.PermissionsPolicy.Geolocation.Self();
                options.PermissionsPolicy.Fullscreen.Self();

                options.Csp.ImgSrc
                    .From("https://www.gstatic.com/firebasejs/ui/2.0.0/images/auth/flags_sprite_2x.png")
                    .Data()
                    .Blob()
                ;

                options.Csp.FrameSrc
                    .From("https://maps.google.com")
                    .From("https://www.google.com")
                    .Self()
                ;

                // Either the order biometric collection type or the agent biometrics flag enables
                // this block, so the collector scripts are allowed even when only agents use them.
                // Besides the script hosts, it adds unsafe-eval to script-src, unsafe-inline to
                // style-src and data: to connect-src.
                if (orderConfig.Value.BiometricCollectionType == BiometricCollectionTypes.Norletra || norletraBioServiceConfig.Value.AgentBiometricsEnabled)
                {
                    options.Csp.ScriptSrc
                        .From("https://www.norletra.com.br/downloads/extension/v2/api/v1/extension-api.js")
                        .From("https://norletra-downloads.s3.sa-east-1.amazonaws.com/extension/v2/api/v1/extension-api.js")
                        .From("https://unpkg.com/norletra-biometric-collector@3.3.5/dist/norletra-biometric-collector-main.js")
                        .From("https://unpkg.com/norletra-biometric-collector@3.3.5/dist/main_ffa59679_3.3.5.js")
                        .From("https://unpkg.com/norletra-biometric-collector@3.3.5/dist/face_api_d3d25326_3.3.5.js")
                        .From("https://unpkg.com/norletra-biometric-collector@3.3.5/dist/en-us_842702b5_3.3.5.js")
                        .From("https://unpkg.com/norletra-biometric-collector@3.3.5/dist/pt-br_f8343e55_3.3.5.js")
                        .From("https://unpkg.com/norletra-biometric-collector@3.3.5/dist/es-cl_70439136_3.3.5.js")
                        .UnsafeEval()
                    ;

                    options.Csp.StyleSrc
                        .UnsafeInline()
                    ;

                    options.Csp.ConnectSrc
                        .Data()
                    ;
                }

                // Runs only when IsConfigured accepts the conference settings. Every source here
                // is the configured Domain with an https prefix, so Domain must be a bare host
                // name with no scheme.
                if (jitsiConfig.Value.IsConfigured())
                {
                    var domain = jitsiConfig.Value.Domain;
                    options.Csp.ScriptSrc
                        .From($"https://{domain}/external_api.js")
                    ;
                    options.Csp.ConnectSrc
                        .From($"https://{domain}/external_api.min.js.map")
                    ;
                    options.Csp.FrameSrc
                        .From($"https://{domain}")
                    ;
                    options.PermissionsPolicy.Camera
                        .For($"https://{domain}")
                    ;
                    options.PermissionsPolicy.Microphone
                        .For($"https://{domain}")
                    ;
                    // Screen wake lock is granted to the page itself as well as to the conference
                    // domain. Camera and microphone already got Self in the first block.
                    options.PermissionsPolicy.ScreenWakeLock
                        .Self()
                        .For($"https://{domain}")
                    ;
                }

                // Adds one connect-src host only when Format1 is among the merged formats that
                // CertificateFormatConfigurator computes.
                if(certificateFormatConfig.Value.CertificateFormats.Contains(CertificateFormats.Format1)){
                    options.Csp.ConnectSrc.From("https://viacep.com.br");
                }

                // Liveness and video identification share this block because both use the same
                // configured client endpoint.
                if (orderConfig.Value.LivenessEnabled || videoIdentificationConfig.Value.Enabled)
                {
                    // The endpoint must be an absolute URI, or this constructor throws and
                    // building the header options fails. The entries use the URI's normalized
                    // text, so an endpoint given as just a scheme and host gains a trailing slash.
                    var uri = new Uri(telreToOptions.Value.Endpoint);
                    options.Csp.StyleSrc.WithNonce();

                    options.Csp.FrameSrc.From(uri.ToString());

                    options.PermissionsPolicy.Camera.For(uri.ToString());
                    options.PermissionsPolicy.Microphone.For(uri.ToString());
                    options.PermissionsPolicy.Geolocation.For(uri.ToString());
                    options.PermissionsPolicy.Fullscreen.For(uri.ToString());
                }
            }
        }
    }
}
