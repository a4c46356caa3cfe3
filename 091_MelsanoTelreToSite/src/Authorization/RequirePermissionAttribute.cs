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
        /// registered.
        /// </summary>
        public RequirePermissionAttribute(Permissions permission, bool onRoot = false)
            : base(Policies.FormatPolicyName(permission, onRoot))
        {
        }
    }
}
