/*
 * Extends the engine's default SPA page parameters. It takes the base result and, when the request
 * path contains "/docs/" in any letter case, adds a robots "noindex" meta tag before returning it.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services;

public class AppSpaDefaultPageParametersProvider : EngineSpaDefaultPageParametersProvider {
    private readonly IHttpContextAccessor httpContextAccessor;

    public AppSpaDefaultPageParametersProvider(IOptions<GeneralConfig> generalConfig, IHttpContextAccessor httpContextAccessor) : base(generalConfig) {
        this.httpContextAccessor = httpContextAccessor;
    }
    
    public override async ValueTask<SpaDefaultPageParameters> GetAsync() {
        var parameters = await base.GetAsync();
        
        var httpContext = httpContextAccessor.HttpContext;
        
        // Matching is by substring. For example, "/Docs/api/x" matches and "/en/docs/" matches,
        // but a path of exactly "/docs" has no trailing slash and does not match.
        if (httpContext.Request.Path.ToString().Contains("/docs/", StringComparison.OrdinalIgnoreCase)) {
            parameters.ExtraMetaTags.Add(new MetaTagDefinition("robots", "noindex"));
        }
        
        return parameters;
    }
}
