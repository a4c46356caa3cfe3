using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// Binds <see cref="CaptchaOptions"/> from the "Captcha" section.
/// </summary>
public class CaptchaConfigurator : IConfigureOptions<CaptchaOptions>
{
    private readonly IConfiguration configuration;

    public CaptchaConfigurator(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public void Configure(CaptchaOptions options) => configuration.GetSection("Captcha").Bind(options);
}

/// <summary>
/// Honours the client address and scheme forwarded by a reverse proxy (X-Forwarded-For, X-Forwarded-Proto);
/// the trusted proxies stay the framework's defaults.
/// </summary>
public class ForwardedHeadersConfigurator : IConfigureOptions<ForwardedHeadersOptions>
{
    public void Configure(ForwardedHeadersOptions options)
    {
        options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
    }
}

/// <summary>
/// The engine's request pipeline options: the initial values of <see cref="MelsanoSpaRequestPipelineOptions"/>;
/// a site adds its own configurator to change them.
/// </summary>
public class EngineSpaRequestPipelineConfigurator : IConfigureOptions<MelsanoSpaRequestPipelineOptions>
{
    public void Configure(MelsanoSpaRequestPipelineOptions options)
    {
    }
}
