using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.AmpliaRegNg.Site.Authorization;

/// <summary>
/// Binds an endpoint to the engine policy named for the permission (one policy per permission is
/// registered by the engine authorization). The policy always asks for the permission on the current
/// subscription, so an endpoint marked enforceSubscription: false, allowParentAudit: true or
/// isAdminMode: true is held to that stricter rule too.
/// </summary>
public class RequirePermissionAttribute : AuthorizeAttribute
{
    public RequirePermissionAttribute(Permissions permission, bool onRoot = false, bool enforceSubscription = true, bool allowParentAudit = false, bool isAdminMode = false)
        : base(Policies.FormatPolicyName(permission, onRoot))
    {
    }
}
