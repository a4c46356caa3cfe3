/*
 * Returns the accessor's current HttpContext, or throws InvalidOperationException when there is
 * none, such as outside a request.
 */
using Microsoft.AspNetCore.Http;

namespace Melsano.Spa.Engine;

internal static class EngineHttpContextAccessorExtensions
{
    public static HttpContext GetRequiredHttpContext(this IHttpContextAccessor httpContextAccessor)
    {
        return httpContextAccessor.HttpContext ?? throw new InvalidOperationException("There is no active HTTP context");
    }
}
