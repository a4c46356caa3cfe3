using Microsoft.AspNetCore.Authorization;

namespace Melsano.Spa.Engine.Authorization
{
    /// <summary>
    /// The request needs the specified arbitrary permission, associated with the belonging subscription.
    /// </summary>
    public class HasPermissionRequirement<TPermissions> : IAuthorizationRequirement
    {
        public TPermissions RequiredPermission { get; private set; }
        /// <summary>
        /// When true, the permission is checked on the root subscription, whatever subscription the
        /// request names.
        /// </summary>
        public bool OnRoot { get; private set; }

        public HasPermissionRequirement(TPermissions requiredPermission, bool onRoot = false)
        {
            RequiredPermission = requiredPermission;
            OnRoot = onRoot;
        }
    }
}
