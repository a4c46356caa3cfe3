/*
 * Adds an Apply overload that also receives the request's HttpContext.
 */
using Microsoft.AspNetCore.Http;

namespace Melsano.Commons.SecurityHeaders.Headers;

public interface IScopedHeaderPolicy : IHeaderPolicy
{
    void Apply(CustomHeadersResult result, HttpContext context);
}
