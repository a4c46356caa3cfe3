/*
 * Picks the policy set name for a request: an explicitly chosen set wins, then a /hangfire path
 * base, and otherwise the default empty name.
 */
using Melsano.Commons.SecurityHeaders.Services;
using Microsoft.AspNetCore.Http;

namespace Melsano.Spa.Engine.Security;

internal class EngineHeaderPolicySetSelector : IHeaderPolicySetSelector
{
    public string GetPolicySetName(HttpContext context)
    {
        var policySetName = context.GetHeaderPolicySet(); // When a policy set is manually selected
        if (policySetName is not null)
            return policySetName;

        // This tests PathBase, not Path. It matches whole segments, so "/hangfire/jobs" matches
        // but "/hangfirex" does not.
        if (context.Request.PathBase.StartsWithSegments("/hangfire"))
            return "HangfireDashboard";

        return "";
    }
}
