using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// Applies General:MaxRequestBodySize to IIS.
/// </summary>
public class IISServerConfigurator : IConfigureOptions<IISServerOptions>
{
    private readonly IOptions<AppGeneralConfig> appConfig;

    public IISServerConfigurator(IOptions<AppGeneralConfig> appConfig)
    {
        this.appConfig = appConfig;
    }

    public void Configure(IISServerOptions options)
    {
        options.MaxRequestBodySize = appConfig.Value.MaxRequestBodySize;
    }
}

/// <summary>
/// Applies General:MaxRequestBodySize and General:DisableMinRequestBodyDataRate to Kestrel.
/// </summary>
public class KestrelServerConfigurator : IConfigureOptions<KestrelServerOptions>
{
    private readonly IOptions<AppGeneralConfig> appConfig;

    public KestrelServerConfigurator(IOptions<AppGeneralConfig> appConfig)
    {
        this.appConfig = appConfig;
    }

    public void Configure(KestrelServerOptions options)
    {
        options.Limits.MaxRequestBodySize = appConfig.Value.MaxRequestBodySize;
        if (appConfig.Value.DisableMinRequestBodyDataRate)
        {
            options.Limits.MinRequestBodyDataRate = null;
        }
    }
}

/// <summary>
/// With General:IgnoreAcceptLanguageHeader, the client's Accept-Language header no longer picks the
/// culture (the query string and the site's default culture still do).
/// </summary>
public class RequestLocalizationConfigurator : IConfigureOptions<RequestLocalizationOptions>
{
    private readonly IOptions<AppGeneralConfig> appConfig;

    public RequestLocalizationConfigurator(IOptions<AppGeneralConfig> appConfig)
    {
        this.appConfig = appConfig;
    }

    public void Configure(RequestLocalizationOptions options)
    {
        if (appConfig.Value.IgnoreAcceptLanguageHeader)
        {
            options.RequestCultureProviders = options.RequestCultureProviders.Where(p => p is not AcceptLanguageHeaderRequestCultureProvider).ToList();
        }
    }
}

/// <summary>
/// The site's controllers name the "AllowAll" CORS policy, so the pipeline runs the CORS middleware.
/// </summary>
public class SpaRequestPipelineConfigurator : IConfigureOptions<MelsanoSpaRequestPipelineOptions>
{
    public void Configure(MelsanoSpaRequestPipelineOptions options)
    {
        options.UseCors = true;
    }
}

/// <summary>
/// With a custom static home page, the sign-in redirect goes to /private under the site URI.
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
            options.RedirectUri = generalConfig.Value.GetSiteUri().AbsoluteUri.TrimEnd('/') + "/private";
        }
    }
}
