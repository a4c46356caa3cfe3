using System;
using System.Linq;

namespace Melsano.FaceTec.Client
{
    /// <summary>
    /// Options for FaceTec integration
    /// </summary>
    public class FaceTecOptionsBase
    {
        /// <summary>
        /// Kept settable for configuration binding. Read through the extension methods, which trim
        /// the value and accept PEM or Base64.
        /// </summary>
        [Obsolete("Use GetPublicFaceScanEncryptionKey() or HasPublicFaceScanEncryptionKey() instead")]
        public string? PublicFaceScanEncryptionKey { get; set; }
        public string? Endpoint { get; set; }
        public string? ApiKey { get; set; }
    }

    /// <summary>
    /// Options for FaceTec integration
    /// </summary>
    public class FaceTecOptions : FaceTecOptionsBase
    {
        /// <summary>
        /// Whether to disable the FaceTec integration in the plugin
        /// The integration is automatically disabled if no options are specified
        /// </summary>
        public bool Disabled { get; set; } = false;

        /// <summary>
        /// FaceTec device key identifier.
        /// Optional in FaceTec proxy mode (see below).
        /// Required in FaceTec non-proxy mode (see below)
        /// </summary>
        public string? DeviceKeyIdentifier { get; set; }

        /// <summary>
        /// FaceTec production key.
        /// </summary>
        public string? ProductionKey { get; set; }

       
        
        /// <summary>
        /// If +true+, SDK inside Iframe usage is allowed.
        /// If not set in non proxy mode, no iframe will be allowed
        /// If not set in https://dev.facetec.com/#configuration, default will be to allow iframes.
        /// </summary>
        public bool? AllowIframeUsage { get; set; }

        /// <summary>
        /// Specifies whether FaceTec is configured to access the Proxy Service
        /// </summary>
        public bool UsingProxyServer { get; set; }

        /// <summary>
        /// Base Url for FaceTec.Client assets
        /// 
        /// Optional in FaceTec non-proxy mode (see below). In this case, it defaults to Client resources nuget package
        /// Optional in FaceTec proxy mode (see below). 
        ///     - If defined, no needed assets will be included into the project, and the browser will send request directly to given Url
        ///     - If not defined, the needed assets will be included to the project output directory under ~/assets/facetec-sdk folder
        ///     - In any case for proxy mode, if given a Url that doesn't contain any needed assets, you should include them into the project output directory manually.
        /// </summary>
        public string? AssetsBaseUrl { get; set; }

        /// <summary>
        /// Version of the FaceTec Browser used by the assets referenced in <see cref="AssetsBaseUrl"/> 
        /// 
        /// Can be left blank if not used.
        /// </summary>
        public string? BrowserSdkVersion { get; set; }

        /// <summary>
        /// Optional prefix for FaceTec proxy middleware endpoints.
        /// Available only in proxy mode. Ignored in non proxy mode.
        /// </summary>
        public string? ProxyRoutePrefix { get; set; }

        /// <summary>
        /// Optional override for hosting the FaceTec SDK assets.
        /// Available only in proxy mode. Ignored in non proxy mode.
        /// </summary>
        public string? ProxyAssetsPath { get; set; }

        /// <summary>
        /// Optional duration to cache remore <see cref="FaceTecOptions"/> for proxy mode.
        /// Ignored in non proxy mode.
        /// </summary>
        public double ConfigCacheDurationMinutes
        {
            // Both properties share one TimeSpan, so whichever is assigned last wins. For example,
            // 30 gives a 30-minute cache.
            get => ConfigCacheDuration.TotalMinutes;
            set => ConfigCacheDuration = TimeSpan.FromMinutes(value);
        }

        /// <summary>
        /// Duration to cache remore <see cref="FaceTecOptions"/> for proxy mode
        /// Ignored in non proxy mode
        /// </summary>
        public TimeSpan ConfigCacheDuration { get; set; } = TimeSpan.FromHours(1);
    }

    /// <summary>
    /// Extension methods for <see cref="FaceTecOptions"/>
    /// </summary>
    public static class FaceTecOptionsExtensions
    {
        /// <summary>
        /// Whether required options were supplied in the configuration.
        /// This does not mean that the plugin features necessarily work.
        /// </summary>
        /// <param name="options">The options to check.</param>
        /// <returns>True if enough configuration options are set.</returns>
        public static bool IsConfigured(this FaceTecOptions options)
        {
            // Non-proxy mode needs the device key, encryption key and endpoint locally. Proxy mode
            // needs only the endpoint and ApiKey because the rest comes from the remote config.
            if (!options.UsingProxyServer)
            {
                return !String.IsNullOrEmpty(options.DeviceKeyIdentifier)
                    && options.HasPublicFaceScanEncryptionKey()
                    && !String.IsNullOrEmpty(options.Endpoint);
            }
            else
            {
                return !String.IsNullOrEmpty(options.Endpoint)
                    && !String.IsNullOrEmpty(options.ApiKey);
            }
        }

        /// <summary>
        /// Whether FaceTec is enabled using these options.
        /// Requires both <see cref="FaceTecOptions.Disabled"/> to be false,
        /// as well as <see cref="IsConfigured(FaceTecOptions)"/> returning true.
        /// </summary>
        public static bool IsEnabled(this FaceTecOptions options)
        {
            return options.IsConfigured() && !options.Disabled;
        }

        /// <summary>
        /// Returns these configured options if <see cref="FaceTecOptions.Disabled"/> is false
        /// and <see cref="IsConfigured(FaceTecOptions)"/> returns true, throwing otherwise.
        /// </summary>
        /// <returns>These options if the plugin is enabled.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the plugin is disabled.</exception>
        public static FaceTecOptions CheckEnabled(this FaceTecOptions options)
        {
            // Disabled is checked first, so a disabled and unconfigured setup reports "disabled".
            if (options.Disabled)
            {
                throw new InvalidOperationException("FaceTec integration is disabled");
            }
            if (!options.IsConfigured())
            {
                throw new InvalidOperationException("FaceTec integration is not configured");
            }
            return options;
        }
    }

    /// <summary>
    /// Extension methods for <see cref="FaceTecOptionsBase"/> and <see cref="FaceTecOptions"/>
    /// </summary>
    public static class FaceTecOptionsBaseExtensions
    {
        private const string PemBeginMarker = "-----BEGIN PUBLIC KEY-----";
        private const string PemEndMarker = "-----END PUBLIC KEY-----";

        /// <summary>
        /// Whether a FaceTec public face scan encryption key is set.
        /// </summary>
        public static bool HasPublicFaceScanEncryptionKey(this FaceTecOptionsBase options)
        {
            return !String.IsNullOrEmpty(getRawPublicFaceScanEncryptionKey(options));
        }

        /// <summary>
        /// Returns the FaceTec public face scan encryption key.
        /// This is the same as using <see cref="GetPublicFaceScanEncryptionKeyBytes(FaceTecOptionsBase)"/>
        /// and decoding the bytes into a PEM-encoded string.
        /// If no key is set, returns null.
        /// </summary>
        public static string? GetPublicFaceScanEncryptionKey(this FaceTecOptionsBase options)
        {
            var keyBytes = options.GetPublicFaceScanEncryptionKeyBytes();
            if (keyBytes == null || keyBytes.Length == 0)
            {
                return null;
            }
            // Always rebuilds a PEM block, even from bare Base64 input. InsertLineBreaks wraps the
            // body at 76 characters, and line endings follow Environment.NewLine, so output
            // differs by platform.
            return $"{PemBeginMarker}{Environment.NewLine}{Convert.ToBase64String(keyBytes, Base64FormattingOptions.InsertLineBreaks)}{Environment.NewLine}{PemEndMarker}";
        }

        public static byte[]? GetPublicFaceScanEncryptionKeyBytes(this FaceTecOptionsBase options)
        {
            var pemString = getRawPublicFaceScanEncryptionKey(options);
            if (String.IsNullOrEmpty(pemString))
            {
                return null;
            }
            // Three accepted forms: PEM text, Base64 of raw key bytes, or Base64 of a whole PEM
            // document.
            if (pemString.Contains(PemBeginMarker))
            {
                return InternalUtil.DecodePem(pemString);
            }
            byte[]? bytes;
            try
            {
                bytes = Convert.FromBase64String(pemString);
            }
            catch
            {
                // The error message includes the configured key value.
                throw new Exception("PublicFaceScanEncryptionKey is neither in PEM nor Base64 format: '" + pemString + "'");
            }
            try
            {
                // Raw key bytes decoded as ASCII will not contain the marker, so they fall through
                // to the plain bytes below. If decoding the inner PEM fails, the empty catch also
                // falls back to the outer bytes.
                var pem = System.Text.Encoding.ASCII.GetString(bytes);
                if (pem.Contains(PemBeginMarker))
                {
                    return InternalUtil.DecodePem(pem);
                }
            }
            catch { }
            return bytes;
        }

        private static string? getRawPublicFaceScanEncryptionKey(FaceTecOptionsBase options)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // Trimmed, so a whitespace-only value counts as no key.
            return options.PublicFaceScanEncryptionKey?.Trim();
#pragma warning restore CS0618 // Type or member is obsolete
        }
    }

    internal static class InternalUtil
    {
        /// <summary>
        /// Decodes a PEM-encoded string into bytes without using any cryptographic types.
        /// </summary>
        /// <param name="pem">A PEM-encoded string.</param>
        /// <returns>The decoded bytes.</returns>
        public static byte[] DecodePem(byte[] pem)
        {
            return DecodePem(System.Text.Encoding.ASCII.GetString(pem));
        }

        /// <summary>
        /// Decodes a PEM-encoded string into bytes without using any cryptographic types.
        /// </summary>
        /// <param name="pem">A PEM-encoded string.</param>
        /// <returns>The decoded bytes.</returns>
        public static byte[] DecodePem(string pem)
        {
            // Every line not starting with "---" is taken as Base64, so the text must hold nothing
            // besides the markers and the key body. Invalid Base64 throws FormatException.
            var lines = pem.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var base64Content = string.Join("", lines.Where(l => !l.StartsWith("---")));
            return Convert.FromBase64String(base64Content);
        }
    }
}
