/*
 * Builds deep links that open the vendor's mobile app, from the configured site URI. Both public
 * methods form "psc-<VendorCode>://<site authority>/<path>?<query>". On Android they wrap that
 * link in an intent URI whose browser fallback is the store URL.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Services;

public class LinksProvider
{
    public const string SchemePrefix = "psc";

    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<MobileAppConfig> mobileAppConfig;

    public LinksProvider(
        IOptions<GeneralConfig> generalConfig,
        IOptions<MobileAppConfig> mobileAppConfig)
    {
        this.generalConfig = generalConfig;
        this.mobileAppConfig = mobileAppConfig;
    }

    public string GetAuthenticateDeepLink(
        string requestId, string requestVersion, MobileOS mobileOS)
    {
        GeneralConfig gConf = generalConfig.Value;
        MobileAppConfig maConf = mobileAppConfig.Value;

        Uri siteUri = gConf.GetSiteUri();

        var query = $"rid={requestId}&v={requestVersion}";
        // A plain-http site adds u=1, so request id 7 with version 3 yields the query
        // rid=7&v=3&u=1.
        if (siteUri.Scheme == Uri.UriSchemeHttp) query += "&u=1";

        Uri requestUri = new($"{SchemePrefix}-{maConf.VendorCode}://{siteUri.Authority}/cma?{query}");

        if (mobileOS == MobileOS.Android)
            requestUri = createAndroidIntentUri(requestUri, maConf.GetAndroidStoreUrl());

        return requestUri.AbsoluteUri;
    }

    public string GetIssueDeepLink(
        string? orderNumber, string? issueSecret1, string? issueSecret2, MobileOS mobileOS)
    {
        GeneralConfig gConf = generalConfig.Value;
        MobileAppConfig maConf = mobileAppConfig.Value;

        Uri siteUri = gConf.GetSiteUri();

        // Each non-null value is appended in this order. With all three null and an https site,
        // the query stays empty and no question mark is added.
        var query = "";
        if (orderNumber != null) query += "o=" + orderNumber;
        if (issueSecret1 != null) query += "&k1=" + issueSecret1;
        if (issueSecret2 != null) query += "&k2=" + issueSecret2;

        if (siteUri.Scheme == Uri.UriSchemeHttp) query += "&u=1";

        string requestUri = $"{SchemePrefix}-{maConf.VendorCode}://{siteUri.Authority}/cmi";
        if (query != "") requestUri += "?" + query;

        Uri issueUri = new(requestUri);

        if (mobileOS == MobileOS.Android)
            issueUri = createAndroidIntentUri(issueUri, maConf.GetAndroidStoreUrl());

        return issueUri.AbsoluteUri;
    }

    /// <summary>
    /// Keeps the authority, path and query, and moves the custom scheme into the scheme= field. The
    /// fallback URL is percent-escaped so its reserved characters can't break the fragment. A null
    /// fallback leaves the field empty.
    /// </summary>
    private static Uri createAndroidIntentUri(Uri uri, string? fallbackUrl = null)
    {
        var encFallbackUrl = fallbackUrl == null ? String.Empty : Uri.EscapeDataString(fallbackUrl);

        return new($"intent://{uri.Authority}{uri.PathAndQuery}#Intent;scheme={uri.Scheme};S.browser_fallback_url={encFallbackUrl};end");
    }
}
