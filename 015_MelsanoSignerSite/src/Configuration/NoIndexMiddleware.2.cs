using Microsoft.AspNetCore.Http;

namespace Melsano.Signer.Site.Configuration;

public class NoIndexMiddleware
{
    private readonly RequestDelegate next;

    public NoIndexMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    /// <summary>
    /// Matches by prefix and ignores case, so "/Validate/x" and "/validateXYZ" are marked as well.
    /// </summary>
    public async Task InvokeAsync(HttpContext context)
    {
        // Check if the request path starts with /validate
        if(context.Request.Path.ToString().StartsWith("/validate", StringComparison.InvariantCultureIgnoreCase))
        {
            // Add the X-Robots-Tag header
            context.Response.OnStarting(state =>
            {
                var httpContext = (HttpContext)state;
                httpContext.Response.Headers.Append("X-Robots-Tag", "noindex");
                return Task.CompletedTask;
            }, context);
        }

        // Call the next middleware in the pipeline
        await next(context);
    }
}
