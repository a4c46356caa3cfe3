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
    /// scope is asked for. The policy always asks for the permission on the whole subscription, so a
    /// partial grant never passes it, whatever allowPartialOperation says.
    /// </summary>
    public RequirePermissionAttribute(Permissions permission, bool onRoot = false, bool allowPartialOperation = false) 
        : base(Policies.FormatPolicyName(permission, onRoot))
    { 
    }
}
