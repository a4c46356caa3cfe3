using Melsano.FaceTec.Api;
using Melsano.FaceTec.Api.Configuration;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.SessionToken;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using FaceTecSessionTokenResponse = Melsano.FaceTec.Api.SessionToken.FaceTecSessionTokenResponse;

namespace Melsano.FaceTec.Client
{
    public interface IFaceTecClient
    {
        Task<FaceTecConfigModel> GetConfigAsync();
        Task<FaceTecSessionTokenResponse> GetSessionTokenAsync(FaceTecApiHeaders headers);
        Task<FaceTecLiveness3dResponse> ProcessLiveness3dAsync(FaceTecLiveness3dRequest request, FaceTecApiHeaders headers);
        Task<FaceTecIdScanOnlyResponse> ProcessIdScanOnlyAsync(FaceTecIdScanOnlyRequest request, FaceTecApiHeaders headers);
        Task<BioSessionFaceTecDataSummary> GetSessionDataAsync(string sessionId);
    }

    /// <summary>
    /// Transient service, so each instance re-reads options and shares only the IMemoryCache.
    /// </summary>
    internal partial class FaceTecClient : IFaceTecClient
    {
        private const string DefaultAssetsPath = "/assets/facetec-sdk/";
        private readonly Lazy<FaceTecOptions> options;
        private readonly IFaceTecHttpClient httpClient;
        private readonly IMemoryCache memoryCache;

        public FaceTecClient(IOptions<FaceTecOptions> options, IFaceTecHttpClient httpClient, IMemoryCache memoryCache)
        {
            // Validation is deferred until first use, so construction never throws. A Lazy in the
            // default thread-safe mode caches a factory exception, so a failing instance keeps
            // rethrowing it.
            this.options = new Lazy<FaceTecOptions>(() => options.Value.CheckEnabled());
            this.httpClient = httpClient;
            this.memoryCache = memoryCache;
        }

        public async Task<FaceTecConfigModel> GetConfigAsync()
        {
            // Get local settings from appsettings.json
            FaceTecOptions localSettings = options.Value;

            // If we are relying on the proxy server for settings, get the cached Config
            FaceTecConfigModel config = null;

            // Remote config is fetched only in proxy mode. In non-proxy mode config stays null and
            // every fallback below yields null.
            if (localSettings.UsingProxyServer)
            {
                config = await getCachedConfigAsync();
            }

            string assetsBaseUrl = null;

            // An explicit AssetsBaseUrl wins in both modes. In non-proxy mode without one,
            // AssetsBaseUrl stays null.
            if (!string.IsNullOrEmpty(localSettings.AssetsBaseUrl))
            {
                assetsBaseUrl = localSettings.AssetsBaseUrl;
            }
            else if (localSettings.UsingProxyServer)
            {
                string proxyAssetsPath = !string.IsNullOrEmpty(localSettings.ProxyAssetsPath) ? localSettings.ProxyAssetsPath : DefaultAssetsPath;
                // "/assets/facetec-sdk/" becomes "assets/facetec-sdk/". Dropping the leading slash
                // keeps the path relative to Endpoint, and the trailing slash keeps the last
                // segment when assets are resolved against it.
                proxyAssetsPath = proxyAssetsPath.TrimStart('/').TrimEnd('/') + "/";
                assetsBaseUrl = new System.Uri(new System.Uri(localSettings.Endpoint.TrimEnd('/') + "/"), proxyAssetsPath).ToString();
            }

            // Each key prefers the local setting and falls back to the remote one field by field.
            // Reading the encryption key throws if the configured value is neither PEM nor Base64.
            FaceTecConfigModel model = new FaceTecConfigModel()
            {
                AllowIframeUsage = localSettings.AllowIframeUsage,
                DeviceKeyIdentifier = localSettings.DeviceKeyIdentifier ?? config?.DeviceKeyIdentifier,
                ProductionKey = localSettings.ProductionKey ?? config?.ProductionKey,
                PublicFaceScanEncryptionKey = localSettings.GetPublicFaceScanEncryptionKey() ?? config?.PublicFaceScanEncryptionKey,
                AssetsBaseUrl = assetsBaseUrl,
                BrowserSdkVersion = localSettings.BrowserSdkVersion
            };

            return model;
        }

        /// <summary>
        /// Retrieves the FaceTec <see cref="FaceTecConfigModel"/> from the proxy service, which contains the APIKey details
        /// necessary for non-proxy methods.
        /// </summary>
        /// <returns></returns>
        private async Task<FaceTecConfigModel> getCachedConfigAsync()
        {
            // Normally, the config is only fetched by the client and passed to the plugin, however in some cases the plugin needs the
            // the doc auth provider's endpoint and APIKey to perform Face Match and Liveness checks.
            return await memoryCache.GetOrCreateAsync("FaceTecConfigModel", async entry =>
            {
                // The key is shared by every client using the same IMemoryCache. GetOrCreateAsync
                // does not lock, so concurrent misses can fetch twice.
                entry.SetAbsoluteExpiration(options.Value.ConfigCacheDuration);
                // Sent without per-user headers. In proxy mode the route is prefixed with
                // ProxyRoutePrefix.
                return await httpClient.ApiGetAsync<FaceTecConfigModel>("config");
            });
        }

        /// <summary>
        /// Retrieves data of a session
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public async Task<BioSessionFaceTecDataSummary> GetSessionDataAsync(string sessionId)
        {
            // sessionId is inserted into the path unescaped; null or empty gives "sessions/".
            return await httpClient.ApiGetAsync<BioSessionFaceTecDataSummary>($"sessions/{sessionId}");
        }

        /// <summary>
        /// Requests a session token
        /// </summary>
        /// <returns></returns>
        public async Task<FaceTecSessionTokenResponse> GetSessionTokenAsync(FaceTecApiHeaders headers)
        {
            // Forwards the caller's browser headers so the service sees the end user's agent, IP
            // and session state.
            return await httpClient.ApiGetAsync<FaceTecSessionTokenResponse>($"session-token", headers);
        }

        /// <summary>
        /// Processes a 3D liveness check
        /// </summary>
        /// <returns></returns>
        public async Task<FaceTecLiveness3dResponse> ProcessLiveness3dAsync(FaceTecLiveness3dRequest request, FaceTecApiHeaders headers)
        {
            // The request object is camelCase-serialized with null members omitted.
            return await httpClient.ApiPostAsync<FaceTecLiveness3dResponse>($"liveness-3d", headers, request);
        }

        public async Task<FaceTecIdScanOnlyResponse> ProcessIdScanOnlyAsync(FaceTecIdScanOnlyRequest request, FaceTecApiHeaders headers)
        {
            // Same header and body handling as the liveness call.
            return await httpClient.ApiPostAsync<FaceTecIdScanOnlyResponse>($"idscan-only", headers, request);
        }
    }
}
