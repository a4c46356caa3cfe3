using Melsano.Amplia.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.Amplia.Site.Authorization;

/// <summary>
/// Maps a permission, and whether it applies on the root scope, to a named authorization policy, so
/// the policy name format lives in one place.
/// </summary>
public class RequirePermissionAttribute : AuthorizeAttribute
{
    /// <summary>
    /// onRoot defaults to false, so the permission is checked on the regular scope unless the root
    /// scope is asked for.
    /// </summary>
    public RequirePermissionAttribute(Permissions permission, bool onRoot = false) 
        : base(Policies.FormatPolicyName(permission, onRoot))
    { 
    }
}
