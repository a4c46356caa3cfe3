/*
 * Fills in HeaderPolicySetOptions from configuration after the options are first configured. The
 * options name selects a subsection, with "Default" used for the unnamed instance. That subsection
 * is bound onto private config classes, and SecurityHeadersConfigBinder copies across only values
 * that are present. Missing keys, null flags and blank strings leave existing option values
 * untouched, so defaults set in code survive. Plain list keys replace a list while "Add…" keys
 * append to it, and a custom CSP or permissions Value skips that header's per-directive settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Commons.SecurityHeaders.Configuration;
using Melsano.Commons.SecurityHeaders.Headers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.SecurityHeaders.Services;

internal class SecurityHeadersPostConfigurator
    : IPostConfigureOptions<HeaderPolicySetOptions>
{
    /// <summary>
    /// Subsection read for the unnamed options instance, so the default policy set lives under
    /// "Default" rather than the section root.
    /// </summary>
    private const string DefaultSectionName = "Default";

    /// <summary>
    /// Parent section whose children are named after the option sets.
    /// </summary>
    private readonly IConfigurationSection configSection;

    public SecurityHeadersPostConfigurator(IConfigurationSection configSection)
    {
        this.configSection = configSection;
    }

    /// <summary>
    /// Runs after the Configure steps for that options name. For example, name "Admin" reads the
    /// child "Admin", while null or Options.DefaultName reads "Default".
    /// </summary>
    public void PostConfigure(string name, HeaderPolicySetOptions options)
    {
        var sectionName = name == null || name == Options.DefaultName
            ? DefaultSectionName
            : name;
        var config = new SecurityHeadersConfig();

        var section = configSection.GetSection(sectionName);
        // Keys missing from the section stay null, or for ListSeparator stay ",". The binder below
        // treats those as "not configured".
        ConfigurationBinder.Bind(section, config);

        // The binder keeps the config so that splitList can use its ListSeparator.
        var binder = new SecurityHeadersConfigBinder(config);
        binder.Bind(options);
    }

    /// <summary>
    /// Copies the bound configuration onto the options, checking each value for presence before
    /// writing it.
    /// </summary>
    private class SecurityHeadersConfigBinder
    {
        private readonly SecurityHeadersConfig config;

        public SecurityHeadersConfigBinder(SecurityHeadersConfig config)
        {
            this.config = config;
        }

        public void Bind(HeaderPolicySetOptions options)
        {
            // Enabled is nullable, so a missing key cannot switch the policy set off by accident.
            if (config.Enabled.HasValue)
            {
                options.Enabled = config.Enabled.Value;
            }            

            // With no Csp section, the CSP options keep whatever code already set.
            if (config.Csp != null)
            {
                configureCspOptions(config.Csp, options.Csp);
            }            

            if (config.PermissionsPolicy != null)
            {            
                configurePermissionPolicyOptions(config.PermissionsPolicy, options.PermissionsPolicy);
            }

            if (!string.IsNullOrWhiteSpace(config.ReferrerPolicy))
            {
                options.ReferrerPolicy.Value = config.ReferrerPolicy;
            }

            // RemoveHeaders replaces the whole list: Clear runs first, then the split entries are
            // added.
            if (!string.IsNullOrWhiteSpace(config.RemoveHeaders))
            {
                options.RemoveHeaders.Headers.Clear();
                options.RemoveHeaders.AddRange(splitList(config.RemoveHeaders));
            }

            // Runs after the replacement above, so both keys can be combined. RemoveHeaders
            // "Server" with AddRemoveHeaders "X-Powered-By" gives Server, X-Powered-By, while
            // AddRemoveHeaders alone appends to the existing list.
            if (!string.IsNullOrWhiteSpace(config.AddRemoveHeaders))
            {
                options.RemoveHeaders.AddRange(splitList(config.AddRemoveHeaders));
            }

            if (!string.IsNullOrWhiteSpace(config.StrictTransportSecurity))
            {
                options.StrictTransportSecurity.Value = config.StrictTransportSecurity;
            }

            if (!string.IsNullOrWhiteSpace(config.XContentTypeOptions))
            {
                options.XContentTypeOptions.Value = config.XContentTypeOptions;
            }

            if (!string.IsNullOrWhiteSpace(config.XFrameOptions))
            {
                options.XFrameOptions.Value = config.XFrameOptions;
            }            

            // Value and ReportOnly are applied independently, so a section with only ReportOnly
            // keeps the existing value.
            if (config.CrossOriginEmbedder != null)
            {
                if (!string.IsNullOrWhiteSpace(config.CrossOriginEmbedder.Value))
                {
                    options.CrossOriginEmbedder.Value = config.CrossOriginEmbedder.Value;
                }

                if (config.CrossOriginEmbedder.ReportOnly.HasValue)
                {
                    options.CrossOriginEmbedder.ReportOnly = config.CrossOriginEmbedder.ReportOnly.Value;
                }
            }

            if (config.CrossOriginOpener != null)
            {
                if (!string.IsNullOrWhiteSpace(config.CrossOriginOpener.Value))
                {
                    options.CrossOriginOpener.Value = config.CrossOriginOpener.Value;
                }

                if (config.CrossOriginOpener.ReportOnly.HasValue)
                {
                    options.CrossOriginOpener.ReportOnly = config.CrossOriginOpener.ReportOnly.Value;
                }
            }

            if (!string.IsNullOrWhiteSpace(config.CrossOriginResource))
            {
                options.CrossOriginResource.Value = config.CrossOriginResource;
            }            
        }

        /// <summary>
        /// A non-blank Value is stored as CustomValue, and the return skips every per-feature
        /// setting below.
        /// </summary>
        private void configurePermissionPolicyOptions(PermissionsPolicyConfig config, PermissionsPolicyOptions options)
        {
            if (!string.IsNullOrWhiteSpace(config.Value))
            {
                options.CustomValue = config.Value;
                return;
            }

            configureDirective(options.Accelerometer, config.Accelerometer);
            configureDirective(options.AmbientLightSensor, config.AmbientLightSensor);
            configureDirective(options.Autoplay, config.Autoplay);
            configureDirective(options.Camera, config.Camera);
            configureDirective(options.DisplayCapture, config.DisplayCapture);
            configureDirective(options.EncryptedMedia, config.EncryptedMedia);
            configureDirective(options.Fullscreen, config.Fullscreen);
            configureDirective(options.Geolocation, config.Geolocation);
            configureDirective(options.Gyroscope, config.Gyroscope);
            configureDirective(options.Hid, config.Hid);
            configureDirective(options.IdentityCredentialsGet, config.IdentityCredentialsGet);
            configureDirective(options.IdleDetection, config.IdleDetection);
            configureDirective(options.LocalFonts, config.LocalFonts);
            configureDirective(options.Magnetometer, config.Magnetometer);
            configureDirective(options.Microphone, config.Microphone);
            configureDirective(options.Midi, config.Midi);
            configureDirective(options.OtpCredentials, config.OtpCredentials);
            configureDirective(options.Payment, config.Payment);
            configureDirective(options.PKCredentialsCreate, config.PKCredentialsCreate);
            configureDirective(options.PKCredentialsGet, config.PKCredentialsGet);
            configureDirective(options.ScreenWakeLock, config.ScreenWakeLock);
            configureDirective(options.Serial, config.Serial);
            configureDirective(options.StorageAccess, config.StorageAccess);
            configureDirective(options.Usb, config.Usb);
            configureDirective(options.WebShare, config.WebShare);
            configureDirective(options.WindowManagement, config.WindowManagement);
        }       

        /// <summary>
        /// Values are copied as written, with no list splitting, and blank values leave the
        /// builder's current CustomValue untouched.
        /// </summary>
        private void configureDirective(
            PermissionsPolicyDirectiveBuilder permissionsPolicyDirectiveBuilder,
            string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                permissionsPolicyDirectiveBuilder.CustomValue = value;
            }
        }

        /// <summary>
        /// ReportOnly is applied before the Value check, so it also holds for a custom policy
        /// string; ContentSecurityPolicyHeader.Build passes ReportOnly along with CustomValue.
        /// </summary>
        private void configureCspOptions(ContentSecurityPolicyConfig config, ContentSecurityPolicyOptions options)
        {
            if (config.ReportOnly.HasValue)
            {
                options.ReportOnly = config.ReportOnly.Value;
            }

            // With a custom value, all remaining directive settings are skipped, and the header
            // emits this string with only "{cspNonce}" substituted.
            if (!string.IsNullOrWhiteSpace(config.Value))
            {
                options.CustomValue = config.Value;
                return;
            }
            
            configureGeneralSources(options.GeneralSrc, config.GeneralSrc, config.AddGeneralSrc);            
            configureDirective(options.BaseUri, config.BaseUri, config.AddBaseUri);            
            configureDirective(options.ChildSrc, config.ChildSrc, config.AddChildSrc);           
            configureDirective(options.ConnectSrc, config.ConnectSrc, config.AddConnectSrc); 
            configureDirective(options.DefaultSrc, config.DefaultSrc, config.AddDefaultSrc);
            configureDirective(options.FontSrc, config.FontSrc, config.AddFontSrc);
            configureDirective(options.FormAction, config.FormAction, config.AddFormAction);
            configureDirective(options.FrameAncestors, config.FrameAncestors, config.AddFrameAncestors);
            configureDirective(options.FrameSrc, config.FrameSrc, config.AddFrameSrc);
            configureDirective(options.ImgSrc, config.ImgSrc, config.AddImgSrc);
            configureDirective(options.ManifestSrc, config.ManifestSrc, config.AddManifestSrc);
            configureDirective(options.MediaSrc, config.MediaSrc, config.AddMediaSrc);            
            configureDirective(options.ObjectSrc, config.ObjectSrc, config.AddObjectSrc);            
            // Sandbox has its own config shape, an on/off flag plus a permissions list, so it does
            // not use the source-list helper.
            configureSandboxDirective(options.Sandbox, config.Sandbox);
            configureDirective(options.ScriptSrc, config.ScriptSrc, config.AddScriptSrc);
            configureDirective(options.ScriptSrcAttr, config.ScriptSrcAttr, config.AddScriptSrcAttr);
            configureDirective(options.ScriptSrcElem, config.ScriptSrcElem, config.AddScriptSrcElem);
            configureDirective(options.StyleSrc, config.StyleSrc, config.AddStyleSrc);
            configureDirective(options.StyleSrcAttr, config.StyleSrcAttr, config.AddStyleSrcAttr);
            configureDirective(options.StyleSrcElem, config.StyleSrcElem, config.AddStyleSrcElem);
            // UpgradeInsecureRequests takes no sources, so only a present boolean changes its
            // Enabled flag.
            if (config.UpgradeInsecureRequests.HasValue)
            {
                options.UpgradeInsecureRequests.Enabled = config.UpgradeInsecureRequests.Value;
            }            
            configureDirective(options.WorkerSrc, config.WorkerSrc, config.AddWorkerSrc);
        }

        /// <summary>
        /// Replaces, then appends. With GeneralSrc "'self', https:" and AddGeneralSrc "data:",
        /// Sources becomes 'self', https:, data:. The replacement assigns a new list, so sources
        /// added in code beforehand are discarded.
        /// </summary>
        private void configureGeneralSources(
            CspGeneralSourcesBuilder builder,
            string sources, string addSources)
        {
            if (!string.IsNullOrWhiteSpace(sources))
            {
                builder.Sources = splitList(sources);
            }

            if (!string.IsNullOrWhiteSpace(addSources))
            {
                builder.Sources.AddRange(splitList(addSources));
            }
        }

        /// <summary>
        /// Same replace-then-append rule for one directive. AddImgSrc alone extends the
        /// code-configured sources, while ImgSrc alone discards them.
        /// </summary>
        private void configureDirective(
            CspDirectiveBuilder cspDirectiveBuilder,
            string sources, string addSources)
        {
            if (!string.IsNullOrWhiteSpace(sources))
            {
                cspDirectiveBuilder.Sources = splitList(sources);
            }

            if (!string.IsNullOrWhiteSpace(addSources))
            {
                cspDirectiveBuilder.Sources.AddRange(splitList(addSources));
            }
        }

        /// <summary>
        /// A null section leaves the sandbox builder as it was. Permissions replaces the list, and
        /// AddPermissions then appends to whichever list is current.
        /// </summary>
        private void configureSandboxDirective(
            SandboxDirectiveBuilder sandboxDirectiveBuilder,
            SandboxDirectiveConfig sandboxDirectiveConfig)
        {
            if (sandboxDirectiveConfig != null)
            {
                if (sandboxDirectiveConfig.Enabled.HasValue)
                {
                    sandboxDirectiveBuilder.Enabled = sandboxDirectiveConfig.Enabled.Value;
                }

                if (!string.IsNullOrWhiteSpace(sandboxDirectiveConfig.Permissions))
                {
                    sandboxDirectiveBuilder.Permissions = splitList(sandboxDirectiveConfig.Permissions);
                }

                if (!string.IsNullOrWhiteSpace(sandboxDirectiveConfig.AddPermissions))
                {
                    sandboxDirectiveBuilder.Permissions.AddRange(splitList(sandboxDirectiveConfig.AddPermissions));
                }
            }
        }

        /// <summary>
        /// Splits on the configured separator, trims each entry and drops empty ones. With ",",
        /// "'self', , https:" yields 'self' and https:. Null or empty input gives a new empty list.
        /// </summary>
        private List<string> splitList(string source)
                => string.IsNullOrEmpty(source) 
                    ? []
                    : source.Split(config.ListSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }

    /// <summary>
    /// Shape of one policy-set subsection. Nullable booleans tell a missing key from false, and
    /// lists are single strings split on ListSeparator.
    /// </summary>
    private class SecurityHeadersConfig
    {
        public bool? Enabled { get; set; }
        public ContentSecurityPolicyConfig Csp { get; set; }
        public string ReferrerPolicy { get; set; }
        public string RemoveHeaders { get; set; }
        public string AddRemoveHeaders { get; set; }
        public string StrictTransportSecurity { get; set; }
        public PermissionsPolicyConfig PermissionsPolicy { get; set; }
        public string XContentTypeOptions { get; set; }
        public string XFrameOptions { get; set; }
        /// <summary>
        /// Applies to every list value in this subsection, including CSP sources, sandbox
        /// permissions and removed headers.
        /// </summary>
        public string ListSeparator { get; set; } = ",";
        public CrossOriginPolicyConfig CrossOriginEmbedder { get; set; }
        public CrossOriginPolicyConfig CrossOriginOpener { get; set; }
        public string CrossOriginResource { get; set; }
    }

    /// <summary>
    /// Each directive has a replacing key and an "Add…" key that appends; Value, when non-blank,
    /// overrides all of them.
    /// </summary>
    private class ContentSecurityPolicyConfig
    {
        public string Value { get; set; }
        public bool? ReportOnly { get; set; }
        public string GeneralSrc { get; set; }
        public string AddGeneralSrc { get; set; }
        public string BaseUri { get; set; }
        public string AddBaseUri { get; set; }
        public string ChildSrc { get; set; }
        public string AddChildSrc { get; set; }
        public string ConnectSrc { get; set; }
        public string AddConnectSrc { get; set; }
        public string DefaultSrc { get; set; }
        public string AddDefaultSrc { get; set; }
        public string FontSrc { get; set; }
        public string AddFontSrc { get; set; }
        public string FormAction { get; set; }
        public string AddFormAction { get; set; }
        public string FrameSrc { get; set; }
        public string AddFrameSrc { get; init; }
        public string FrameAncestors { get; init; }
        public string AddFrameAncestors { get; set; }
        public string ImgSrc { get; set; }
        public string AddImgSrc { get; set; }
        public string ManifestSrc { get; init; }
        public string AddManifestSrc { get; init; }
        public string MediaSrc { get; set; }
        public string AddMediaSrc { get; set; }
        public string ObjectSrc { get; set; }
        public string AddObjectSrc { get; set; }
        public SandboxDirectiveConfig Sandbox { get; set; }
        public string ScriptSrc { get; set; }
        public string AddScriptSrc { get; set; }
        public string ScriptSrcAttr { get; set; }
        public string AddScriptSrcAttr { get; set; }
        public string ScriptSrcElem { get; set; }
        public string AddScriptSrcElem { get; set; }
        public string StyleSrc { get; set; }
        public string AddStyleSrc { get; set; }
        public string StyleSrcAttr { get; set; }
        public string AddStyleSrcAttr { get; set; }
        public string StyleSrcElem { get; set; }
        public string AddStyleSrcElem { get; set; }
        public bool? UpgradeInsecureRequests { get; set; }
        public string WorkerSrc { get; set; }
        public string AddWorkerSrc { get; set; }
    }

    /// <summary>
    /// Enabled is nullable so that Permissions can be set without changing the on/off state.
    /// </summary>
    private class SandboxDirectiveConfig
    {
        public bool? Enabled { get; set; }
        public string Permissions { get; set; }
        public string AddPermissions { get; set; }
    }

    /// <summary>
    /// Value, when non-blank, is used as the whole header and every per-feature key is ignored;
    /// feature values are copied as written.
    /// </summary>
    private class PermissionsPolicyConfig
    {
        public string Value { get; set; }
        public string Accelerometer { get; set; }
        public string AmbientLightSensor { get; set; }
        public string Autoplay { get; set; }
        public string Camera { get; set; }
        public string DisplayCapture { get; set; }
        public string EncryptedMedia { get; set; }
        public string Fullscreen { get; set; }
        public string Geolocation { get; set; }
        public string Gyroscope { get; set; }
        public string Hid { get; set; }
        public string IdentityCredentialsGet { get; set; }
        public string IdleDetection { get; set; }
        public string LocalFonts { get; set; }
        public string Magnetometer { get; set; }
        public string Microphone { get; set; }
        public string Midi { get; set; }
        public string OtpCredentials { get; set; }
        public string Payment { get; set; }
        public string PKCredentialsCreate { get; set; }
        public string PKCredentialsGet { get; set; }
        public string ScreenWakeLock { get; set; }
        public string Serial { get; set; }
        public string StorageAccess { get; set; }
        public string Usb { get; set; }
        public string WebShare { get; set; }
        public string WindowManagement { get; set; }
    }

    /// <summary>
    /// Shared by the embedder and opener policies, each of which takes a value and a report-only
    /// flag.
    /// </summary>
    private class CrossOriginPolicyConfig
    {
        public string Value { get; set; }
        public bool? ReportOnly { get; set; }
    }
}
