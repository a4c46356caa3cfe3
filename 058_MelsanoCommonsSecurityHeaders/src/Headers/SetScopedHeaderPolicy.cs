/*
 * Base for headers whose value is computed per request from the HttpContext. The context-free
 * Apply throws NotSupportedException, so callers must use the two-argument overload.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal abstract class SetScopedHeaderPolicy : IScopedHeaderPolicy
{
    public abstract string Header { get; }

    protected abstract string GetValue(HttpContext httpContext);

    public virtual void Apply(CustomHeadersResult result)
    {
        throw new NotSupportedException();
    }

    public void Apply(CustomHeadersResult result, HttpContext httpContext)
    {
        result.SetHeaders[Header] = GetValue(httpContext);
    }
}
