using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Configuration;

/// <summary>
/// Only with a custom static home page is the sign-in redirect changed, to /private under the site
/// URI; otherwise it is left as configured.
/// </summary>
public class OidcConfigurator : IConfigureOptions<OidcConfig>
{
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<AppGeneralConfig> appConfig;

    public OidcConfigurator(IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appConfig)
    {
        this.generalConfig = generalConfig;
        this.appConfig = appConfig;
    }

    public void Configure(OidcConfig options)
    {
        if (appConfig.Value.UseCustomStaticHomePage)
        {
            // "/private" is appended to the site URI, so a site at a subpath redirects to its own
            // private area.
            options.RedirectUri = generalConfig.Value.GetSiteUri().AbsoluteUri.TrimEnd('/') + "/private";
        }
    }
}
