using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Wraps the requests that reach the SPA: its pages (paths without a file extension) are served uncached, so a new
/// deployment is picked up at once.
/// </summary>
public interface ISpaWrapperMiddleware : IMiddleware
{
}

public class SpaWrapperMiddleware : ISpaWrapperMiddleware
{
    public Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        if (!Path.HasExtension(context.Request.Path.Value))
        {
            context.Response.OnStarting(() =>
            {
                context.Response.Headers.CacheControl = "no-cache, no-store";
                return Task.CompletedTask;
            });
        }
        return next(context);
    }
}

/// <summary>
/// Lets only GET and HEAD requests reach the SPA; other methods get 405.
/// </summary>
public interface ISpaMethodFilterMiddleware : IMiddleware
{
}

public class SpaMethodFilterMiddleware : ISpaMethodFilterMiddleware
{
    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        if (!HttpMethods.IsGet(context.Request.Method) && !HttpMethods.IsHead(context.Request.Method))
        {
            await context.Response.WriteMiddlewareErrorAsync(StatusCodes.Status405MethodNotAllowed, $"Method not allowed: {context.Request.Method} {context.Request.Path}");
            return;
        }
        await next(context);
    }
}

/// <summary>
/// The SPA default page's values: where its files are served from (the CDN, when one is set).
/// </summary>
public class EngineSpaDefaultPageParametersProvider : ISpaDefaultPageParametersProvider
{
    private readonly IOptions<BindingsConfig>? bindingsConfig;
    private readonly IOptions<GeneralConfig>? generalConfig;

    public EngineSpaDefaultPageParametersProvider(IOptions<BindingsConfig> bindingsConfig)
    {
        this.bindingsConfig = bindingsConfig;
    }

    /// <summary>
    /// The form a site's provider derives with (091's): the page title is the site name; no CDN URL.
    /// </summary>
    protected EngineSpaDefaultPageParametersProvider(IOptions<GeneralConfig> generalConfig)
    {
        this.generalConfig = generalConfig;
    }

    public virtual ValueTask<SpaDefaultPageParameters> GetAsync()
    {
        var parameters = new SpaDefaultPageParameters();
        parameters.Values[EngineConstants.SpaDefaultPageParameterNames.DeployUrl] = bindingsConfig?.Value.GetCdnUri(UriKind.Absolute)?.AbsoluteUri ?? "";
        if (generalConfig?.Value.SiteName != null)
        {
            parameters.Values[EngineConstants.SpaDefaultPageParameterNames.Title] = generalConfig.Value.SiteName;
        }
        return ValueTask.FromResult(parameters);
    }
}
