using Melsano.FaceTec.Client;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Melsano.TelreTo.Site.Classes.FaceTec.Configuration;
using Melsano.TelreTo.Site.Classes.FaceTec.SessionToken;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    /// <summary>
    /// The FaceTec SDK client
    /// </summary>
    internal class FaceTecClient : IFaceTecClient
    {
        private const string DefaultAssetsPath = "/assets/facetec-sdk/";

        private readonly Lazy<FaceTecOptions> options;
        private readonly IFaceTecHttpClient httpClient;
        private readonly IMemoryCache memoryCache;

        public FaceTecClient(IOptions<FaceTecOptions> options, IFaceTecHttpClient httpClient, IMemoryCache memoryCache)
        {
            // Lazy defers reading the options and running CheckEnabled until first use, so
            // building the client never evaluates them.
            this.options = new Lazy<FaceTecOptions>(() => options.Value.CheckEnabled());
            this.httpClient = httpClient;
            this.memoryCache = memoryCache;
        }

        /// <summary>
        /// Gets the FaceTec SDK configuration
        /// </summary>
        public async Task<FaceTecConfigModel> GetConfigAsync()
        {
            var localSettings = options.Value;

            FaceTecConfigModel serverConfig = null;
            // Remote settings are fetched only in proxy mode. Otherwise every key comes from the
            // local options alone.
            if (localSettings.UsingProxyServer)
            {
                serverConfig = await getCachedConfigAsync();
            }

            String assetsUrl = null;
            if (!string.IsNullOrEmpty(localSettings.AssetsBaseUrl))
            {
                // Always use the local settings if possible
                assetsUrl = localSettings.AssetsBaseUrl;
            }
            else if (localSettings.UsingProxyServer)
            {
                // These would be local assets, server corresponding server mapping
                string effectiveAssetsPath = !string.IsNullOrEmpty(localSettings.ProxyAssetsPath) ? localSettings.ProxyAssetsPath : DefaultAssetsPath;
                effectiveAssetsPath = effectiveAssetsPath.TrimStart('/').TrimEnd('/') + "/";

                // Construct base url to assets (public-facing server) from Api.Endpoint (PKI server)
                assetsUrl = new Uri(new Uri(localSettings.Endpoint.TrimEnd('/') + "/"), effectiveAssetsPath).ToString();
            }

            // Each key prefers the local option and falls back to the cached server value.
            // AssetsBaseUrl stays null when there is no local URL and no proxy is used.
            return new FaceTecConfigModel
            {
                // Note: on the client, we're going to turn every possible undefined/null property into empty strings,
                // since SDK is set up in Javascript to expect strings
                // If we ever change the client code to run on C# directly, we will need to change the below 
                // logic to not include any nulls/empty strings

                AllowIframeUsage = localSettings.AllowIframeUsage,
                DeviceKeyIdentifier = localSettings.DeviceKeyIdentifier ?? serverConfig?.DeviceKeyIdentifier,
                ProductionKey = localSettings.ProductionKey ?? serverConfig?.ProductionKey,
                PublicFaceScanEncryptionKey = localSettings.GetPublicFaceScanEncryptionKey() ?? serverConfig?.PublicFaceScanEncryptionKey,
                AssetsBaseUrl = assetsUrl,
                BrowserSdkVersion = localSettings.BrowserSdkVersion
            };
        }

        private Task<FaceTecConfigModel> getCachedConfigAsync()
        {
            // One cache entry per process, keyed by the type name, is shared by all callers. A
            // fetch that throws leaves nothing cached, so the next call retries.
            return this.memoryCache.GetOrCreateAsync(nameof(FaceTecConfigModel), async entry =>
            {
                // Remote settings changes become visible only after this duration expires.
                entry.SetAbsoluteExpiration(this.options.Value.ConfigCacheDuration);
                return await httpClient.ApiGetAsync<FaceTecConfigModel>("config");
            });
        }

        /// <summary>
        /// Relays the call to the FaceTec server's "session-token" route with the caller's headers.
        /// </summary>
        public async Task<FaceTecSessionTokenResponse> GetSessionTokenAsync(FaceTecApiHeaders headers)
        {
            return await httpClient.ApiGetAsync<FaceTecSessionTokenResponse>("session-token", headers);
        }

        /// <summary>
        /// Relays the liveness request body and headers unchanged to the "liveness-3d" route.
        /// </summary>
        public async Task<FaceTecLiveness3dResponse> ProcessLiveness3dAsync(FaceTecLiveness3dRequest request, FaceTecApiHeaders headers)
        {
            return await httpClient.ApiPostAsync<FaceTecLiveness3dResponse>("liveness-3d", headers, request);
        }

        /// <summary>
        /// Relays the ID scan request body and headers unchanged to the "idscan-only" route.
        /// </summary>
        public async Task<Api.IdScan.FaceTecIdScanOnlyResponse> ProcessIdScanOnlyAsync(Api.IdScan.FaceTecIdScanOnlyRequest request, FaceTecApiHeaders headers)
        {
            return await httpClient.ApiPostAsync<Api.IdScan.FaceTecIdScanOnlyResponse>("idscan-only", headers, request);
        }
    }
}
