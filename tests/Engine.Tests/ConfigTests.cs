/*
 * Checks that the "General" section binds into GeneralConfig, and that root authentication and
 * mock OIDC authentication stay off when the settings do not mention them.
 */
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Engine.Tests;

public class ConfigTests
{
    private static IConfiguration build(Dictionary<string, string?> values) => new ConfigurationBuilder().AddInMemoryCollection(values).Build();

    [Fact]
    public void GeneralSection_Binds_AndDevModesStayOff()
    {
        var config = build(new()
        {
            ["General:DatabaseProvider"] = "Postgres",
            ["General:SiteUrl"] = "http://127.0.0.1:5000/",
            ["General:ProcessBackgroundJobs"] = "false",
        });
        var general = config.GetSection("General").Get<GeneralConfig>()!;
        // There is no "Oidc" section, so Get returns null and a default OidcConfig is checked
        // instead.
        var oidc = config.GetSection("Oidc").Get<OidcConfig>() ?? new OidcConfig();

        Assert.Equal("Postgres", general.DatabaseProvider);
        Assert.False(general.ProcessBackgroundJobs);
        // GetSiteUri parses SiteUrl, so the host comes from the configured URL.
        Assert.Equal("127.0.0.1", general.GetSiteUri().Host);
        Assert.False(general.RootAuthenticationEnabled);
        Assert.False(oidc.EnableMockAuthentication);
    }
}
