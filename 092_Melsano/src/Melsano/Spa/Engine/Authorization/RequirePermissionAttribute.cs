/*
 * Lets a controller or action require a permission by naming the policy that
 * Policies.FormatPolicyName derives from it and the onRoot flag.
 */
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.Spa.Engine.Authorization;

internal class RequirePermissionAttribute : AuthorizeAttribute {
    public RequirePermissionAttribute(CommonPermissions permission, bool onRoot = false)
        : base(Policies.FormatPolicyName(permission, onRoot)) {
    }
}
