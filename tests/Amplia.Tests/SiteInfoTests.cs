/*
 * Calls site controllers directly within a DI scope of the test host, configured with a mobile app
 * name, code suffix and Android store address. The tests read the supported key sizes, curves and
 * formats per certificate kind, and build mobile deep links for two platforms. They also create
 * the personal subscription twice for the same user, and check that creating a template records
 * one event attributed to the signed-in user.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Configuration;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Api.UriQuery;
using Melsano.Amplia.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// System info (api/system), the mobile app's configuration and deep link, personal subscriptions
/// and the events of a template.
/// </summary>
public sealed class SiteInfoTests : AmpliaHostTests
{
    protected override string[] Settings => ["--MobileApp:Name=Amplia Mobile", "--MobileApp:CodeSuffix=amp", "--MobileApp:AndroidStoreUri=https://store.example/amplia"];

    [Fact]
    public void SystemInfoGivesTheDefaultStoresKeySizesAndCurvesAndTheFormatsPerKind()
    {
        using var scope = host.Services.CreateScope();
        var info = controller<SystemInfoController>(scope);

        Assert.Contains(2048, info.GetSupportedKeySizes());
        Assert.Contains("1.2.840.10045.3.1.7", info.GetSupportedCurves());
        var formats = info.GetSupportedFormats();
        Assert.Contains(CertificateFormats.SSL, formats[CertificateKinds.PublicKey]);
        // SSL is offered for public-key certificates but not for attribute certificates.
        Assert.DoesNotContain(CertificateFormats.SSL, formats[CertificateKinds.Attribute]);
    }

    [Fact]
    public async Task MobileAppGetsItsConfigurationAndAnIssueDeepLinkPerPlatform()
    {
        using var scope = host.Services.CreateScope();
        var config = controller<AppConfigurationController>(scope);

        Assert.Equal("Amplia Mobile", config.Get().MobileAppName);
        // The deep-link result carries the link in a property named data, read by reflection
        // because the result's type is not named here.
        string link(object result) => (string)result.GetType().GetProperty("data")!.GetValue(result)!;
        var ios = new Uri(link(await config.GetDeepLink(new MobileDeepLinkRequest { MobileOS = "iOS", Secret = "AbC123" })));
        // The platform name is padded with spaces, so the controller must trim it before matching.
        var android = link(await config.GetDeepLink(new MobileDeepLinkRequest { MobileOS = " Android ", Secret = "AbC123" }));

        // Parsing the iOS link back gives the issue parameters: the secret passed in and the
        // site's own endpoint.
        var parameters = (CertificateIssueQueryParameters)UriQueryParser.ParseUriParameters(ios);
        Assert.Equal(("AbC123", new Uri("https://amplia.example.com/")), (parameters.Secret, parameters.Endpoint));
        // The link's scheme ends with the configured code suffix.
        Assert.EndsWith("amp", ios.Scheme);
        Assert.StartsWith("intent://", android);
        // The Android link is an intent URI that embeds the store address in escaped form.
        Assert.Contains(Uri.EscapeDataString("https://store.example/amplia"), android);
    }

    [Fact]
    public async Task PersonalSubscriptionIsCreatedOnceForAKnownUser()
    {
        using var scope = host.Services.CreateScope();
        var subscriptions = controller<SubscriptionsController>(scope);

        var first = await subscriptions.GetOrCreatePersonal(ana.Subject);
        var again = await subscriptions.GetOrCreatePersonal(ana.Subject);

        // The second call returns the same subscription instead of creating another, and it is
        // distinct from the host's own subscription.
        Assert.Equal(first.Id, again.Id);
        Assert.NotEqual(subscription.Id, first.Id);
    }

    [Fact]
    public async Task TemplateCreationIsAnEventOfTheTemplate()
    {
        using var scope = host.Services.CreateScope();
        var template = await controller<TemplatesController>(scope).Create(new CreateTemplateRequest { Name = "Web", Kind = CertificateKinds.PublicKey, Format = CertificateFormats.SSL });

        var events = await controller<EventsController>(scope).GetTemplateEvents(template.Id);

        Assert.Equal(EventTypes.TemplateCreated, Assert.Single(events).Type);
        // The single event is attributed to the host user the controllers act as.
        Assert.Equal(ana.Id, Assert.Single(events).AgentId);
    }
}
