using Melsano.Psc.Api;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Psc.Tests;

/// <summary>
/// Deep links (031 LinksProvider) open the PSC app on the phone: a custom scheme per vendor, and on
/// Android an intent that falls back to the store.
/// </summary>
public class PscDeepLinkTests
{
    private static LinksProvider links(string siteUrl)
        => new(Options.Create(new GeneralConfig { SiteUrl = siteUrl }), Options.Create(new MobileAppConfig { VendorCode = "acme", AndroidAppId = "com.acme.psc" }));

    [Fact]
    public void IssueLinkCarriesTheOrderAndSecrets()
    {
        Assert.Equal("psc-acme://psc.example.com/cmi?o=ORD-1&k1=s1", links("https://psc.example.com/").GetIssueDeepLink("ORD-1", "s1", null, MobileOS.IOS));
        // A site on plain HTTP says so, so the app calls it without TLS.
        Assert.Equal("psc-acme://127.0.0.1:5931/cmi?o=ORD-1&u=1", links("http://127.0.0.1:5931/").GetIssueDeepLink("ORD-1", null, null, MobileOS.IOS));
    }

    [Fact]
    public void AndroidAuthorizationLinkFallsBackToTheStore()
    {
        var link = links("https://psc.example.com/").GetAuthenticateDeepLink("rid-1", "1", MobileOS.Android);
        Assert.Equal("intent://psc.example.com/cma?rid=rid-1&v=1#Intent;scheme=psc-acme;S.browser_fallback_url="
            + Uri.EscapeDataString("https://play.google.com/store/apps/details?id=com.acme.psc") + ";end", link);
    }
}
