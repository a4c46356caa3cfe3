using Melsano.TelreTo.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.TelreTo.Site.Authorization
{
    /// <summary>
    /// This attribute must only be applied at web api endpoints
    /// </summary>
    public class RequirePermissionAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// The policy name is built from the permission and the root flag, so the same permission
        /// checked on root and on a subscription maps to two distinct policies that must both be
        /// registered. The engine's policies know no cross-account, on-behalf or dashboard variant:
        /// those flags are accepted and the permission is required either way.
        /// </summary>
        public RequirePermissionAttribute(Permissions permission, bool onRoot = false, bool crossAccount = true, bool onBehalf = false, bool isDashboardPermission = false)
            : base(Policies.FormatPolicyName(permission, onRoot))
        {
        }
    }
}
