using System.Web;
using Melsano.Pki.BrazilTrustServices;
using Microsoft.AspNetCore.DataProtection;

namespace Pki.Tests;

/// <summary>
/// 077: starting the OAuth authorisation with a cloud-certificate service (the services themselves
/// are remote; nothing is sent here).
/// </summary>
public class BrazilTrustServicesTests
{
#pragma warning disable CS0618
    private static readonly ITrustServicesManager manager = TrustServicesManagerFactory.Create(new TrustServicesOptions
    {
        Services =
        {
            new TrustServiceConfig { Service = TrustServiceName.BirdID, ClientId = "birdid-client", ClientSecret = "s1" },
            new TrustServiceConfig { Service = TrustServiceName.GovBR, ClientId = "govbr-client", ClientSecret = "s2" },
        },
    }, DataProtectionProvider.Create("Pki.Tests"));
#pragma warning restore CS0618

    [Fact]
    public void AuthorisationUrlCarriesClientPkceAndProtectedState()
    {
        var auth = manager.StartAuth(TrustServiceName.BirdID, "https://app.test/callback", TrustServiceSessionTypes.SignatureSession, null, "my-state", TimeSpan.FromHours(1));

        var url = new Uri(auth.AuthUrl);
        var query = HttpUtility.ParseQueryString(url.Query);
        Assert.StartsWith("https://api.birdid.com.br/", auth.AuthUrl);
        Assert.Equal("birdid-client", query["client_id"]);
        Assert.Equal("code", query["response_type"]);
        Assert.Equal("S256", query["code_challenge_method"]);
        Assert.Equal("3600", query["lifetime"]);
        // The custom state travels protected, not in clear.
        Assert.False(string.IsNullOrEmpty(query["state"]));
        Assert.DoesNotContain("my-state", auth.AuthUrl);
    }

    [Fact]
    public void GovBrGetsTheStateInTheRedirectUrl()
    {
        // An advanced electronic signature session (091's gov.br signature sessions) asks gov.br for a signature.
        var auth = manager.StartAuth(TrustServiceName.GovBR, "https://app.test/callback?x=1", TrustServiceSessionTypes.AdvancedElectronicSignature, null, null, null);

        var query = HttpUtility.ParseQueryString(new Uri(auth.AuthUrl).Query);
        Assert.Equal("sign", query["scope"]);
        Assert.True(string.IsNullOrEmpty(query["state"]));
        Assert.Contains("&state=", query["redirect_uri"]);
    }
}
