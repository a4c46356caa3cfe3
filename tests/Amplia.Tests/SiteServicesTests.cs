/*
 * Tests site services without the host. It covers the repeatable password key derivator behind the
 * PIN, the access-domain and OpenID Connect redirect configuration, and the HTTP request built for
 * a webhook. Options are wrapped with Options.Create, so later changes to the options object reach
 * the derivator, which the first test relies on.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Services;
using Melsano.Amplia.Site.Utils;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;

namespace Amplia.Tests;

/// <summary>
/// 044's services that the managed-certificate PIN and the webhook notifications rest on.
/// </summary>
public class SiteServicesTests
{
    [Fact]
    public void PinKeyIsDerivedAgainWithTheStoredParametersAfterTheOptionsChange()
    {
        var options = new RepeatablePasswordKeyDerivatorOptions { IterationCount = 1000 };
        var derivator = new RepeatablePasswordKeyDerivator(Options.Create(options));
        // Derives a 32-byte key. The result holds the key together with a string of the parameters
        // used, which is the value that gets stored.
        var result = derivator.DeriveKey("1234", 32);

        // Keys derived before are still found: the parameters travel with the stored value.
        options.IterationCount = 5000;
        options.SaltByteLength = 8;
        Assert.True(derivator.TryRederiveKey("1234", result.KeyDerivationParams, out var again));
        Assert.Equal(result.Key, again);

        // A wrong password gives false instead of throwing.
        Assert.False(derivator.TryRederiveKey("4321", result.KeyDerivationParams, out _));
        // A malformed parameters string is not treated as a mismatch: it throws FormatException.
        Assert.Throws<FormatException>(() => derivator.TryRederiveKey("1234", Convert.ToBase64String(new byte[] { 0x90, 1 }), out _));
    }

    [Fact]
    public void BlankAccessDomainsAreDroppedAndSignInReturnsUnderTheSitesOwnPath()
    {
        // Entries are split on commas and trimmed, and blank ones are dropped.
        Assert.Equal(["a.example.com", "b.example.com"], new AmpliaConfig { AccessDomains = "a.example.com, ,b.example.com" }.GetAccessDomains());

        var oidc = new OidcConfig();
        new OidcConfigurator(Options.Create(new GeneralConfig { SiteUrl = "https://example.com/amplia/" }), Options.Create(new AppGeneralConfig { UseCustomStaticHomePage = true })).Configure(oidc);
        // With a custom static home page, the redirect stays under the site URL's own path and
        // ends in /private.
        Assert.Equal("https://example.com/amplia/private", oidc.RedirectUri);
    }

    [Fact]
    public async Task WebhookRequestCarriesTheSecretAsTheSettingsSayAndEnumNames()
    {
        var eventType = Enum.GetValues<WebhookEventTypes>().First();
        var settings = new WebhookSettings { Url = "http://127.0.0.1:1/hook", AuthType = WebhookAuthenticationTypes.ApiKey, Secret = "s3cr3t" };
        // The anonymous payload has an enum property, and the body is expected to carry the enum's
        // name, not its number.
        var request = WebhookUtils.BuildRequest(new { Type = eventType }, settings, null);

        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.Equal("s3cr3t", request.Headers.GetValues("X-Api-Key").Single());
        // With ApiKey auth the secret goes only in X-Api-Key, and no Authorization header is set.
        Assert.Null(request.Headers.Authorization);
        var body = JObject.Parse(await request.Content!.ReadAsStringAsync());
        Assert.Equal(eventType.ToString(), (string)body["Type"]!);

        settings.AuthType = WebhookAuthenticationTypes.Bearer;
        // Switching to Bearer puts the same secret in the Authorization header instead.
        Assert.Equal("Bearer s3cr3t", WebhookUtils.BuildRequest(new { }, settings, null).Headers.Authorization!.ToString());
    }
}
