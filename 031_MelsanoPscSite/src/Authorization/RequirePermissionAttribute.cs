using Melsano.Psc.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.Psc.Site.Authorization;

/// <summary>
/// Marks the method as only accessible by users who have a specific permission.
/// </summary>
public class RequirePermissionAttribute : AuthorizeAttribute
{

    /// <summary>
    /// Creates an authorization attribute to mark the requirement of <paramref name="permission"/>.
    /// </summary>
    public RequirePermissionAttribute(Permissions permission, bool onRoot = false)
        : base(Policies.FormatPolicyName(permission, onRoot)) {
    }
}
