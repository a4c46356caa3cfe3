using Grant.Id.Client;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// GrantId client options: the "GrantId" section, with what it leaves empty taken from the "Oidc" settings
/// (authority, API name and secret, culture). The client is enabled with OIDC unless the section says otherwise.
/// </summary>
public class GrantIdConfigurator : IConfigureOptions<GrantIdOptions>
{
    private readonly IConfiguration configuration;
    private readonly IOptions<OidcConfig> oidcConfig;

    public GrantIdConfigurator(IConfiguration configuration, IOptions<OidcConfig> oidcConfig)
    {
        this.configuration = configuration;
        this.oidcConfig = oidcConfig;
    }

    public void Configure(GrantIdOptions options)
    {
        var oidc = oidcConfig.Value;
        var section = configuration.GetSection("GrantId");
        options.Enabled = oidc.Enabled && !string.IsNullOrEmpty(oidc.Authority);
        section.Bind(options);
        options.AuthServerUri ??= oidc.Authority;
        options.ResourceOwnerPasswordAppId ??= oidc.ApiName;
        options.ResourceOwnerPasswordAppSecret ??= oidc.ApiSecret;
        options.Culture ??= oidc.Culture;
    }
}
