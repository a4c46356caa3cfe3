using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.AmpliaRegNg.Site.Authorization;

/// <summary>
/// Binds an endpoint to the engine policy named for the permission (one policy per permission is
/// registered by the engine authorization).
/// </summary>
public class RequirePermissionAttribute : AuthorizeAttribute
{
    public RequirePermissionAttribute(Permissions permission, bool onRoot = false)
        : base(Policies.FormatPolicyName(permission, onRoot))
    {
    }
}
