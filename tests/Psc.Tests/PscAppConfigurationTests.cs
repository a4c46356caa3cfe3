/*
 * Builds AppConfigurationController with its options passed in directly and the flavour service
 * resolved from AddFlavourServices. The tests then check what Get reports for the app URL, App
 * Check, account deletion and the first issue-secret field, under the default flavour and under
 * DigitalSignature.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Controllers;
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Services.Flavours;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Psc.Tests;

/// <summary>
/// The app reads its configuration from 031 (api/app-configuration); the site's flavour decides the
/// issue-secret fields the app shows.
/// </summary>
public class PscAppConfigurationTests
{
    private static AppConfigurationController controller(AppGeneralConfig app, FirebaseConfig firebase)
    {
        var services = new ServiceCollection();
        // The flavour service reads AppGeneralConfig from the container, so the same options are
        // registered there and also passed to the controller.
        services.AddSingleton(Options.Create(app));
        services.AddFlavourServices();
        var general = Options.Create(new GeneralConfig { SiteUrl = "https://psc.example.com/" });
        return new AppConfigurationController(general, Options.Create(app), Options.Create(new MobileAppConfig()), Options.Create(firebase),
            Options.Create(new DocsConfig()), new ConfigurationService(general, Options.Create(app)),
            services.BuildServiceProvider().GetRequiredService<IFlavourService>());
    }

    [Fact]
    public void StandardSiteOffersNumericSecretsAndNoAppCheckWithoutFirebase()
    {
        // With defaults, AppUrl falls back to the site URL, App Check is off without a Firebase
        // project number, and account deletion is off.
        var config = controller(new AppGeneralConfig(), new FirebaseConfig()).Get();
        Assert.Equal("https://psc.example.com/", config.AppUrl);
        Assert.False(config.IsAppCheckEnabled);
        Assert.False(config.IsAccountDeletionEnabled);
        Assert.True(config.ConfigurableFields.IssueSecret1.PreferNumericKeyboard);
    }

    [Fact]
    public void DigitalSignatureSiteHidesTheManagementPassword()
    {
        // A project number turns App Check on, Local deletion mode enables account deletion, and
        // the explicit AppUrl replaces the site URL.
        var config = controller(new AppGeneralConfig { Flavour = Flavours.DigitalSignature, AppUrl = "https://app.example.com/", AccountDeletionMode = AccountDeletionModes.Local },
            new FirebaseConfig { ProjectNumber = "42" }).Get();
        Assert.Equal("https://app.example.com/", config.AppUrl);
        Assert.True(config.IsAppCheckEnabled);
        Assert.True(config.IsAccountDeletionEnabled);
        Assert.True(config.ConfigurableFields.IssueSecret1.ShouldBeHidden);
    }
}
