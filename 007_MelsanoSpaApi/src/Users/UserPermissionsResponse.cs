/*
 * Pairs a set of roles with a set of root roles, each in its own generic type.
 */
using System.Collections.Generic;

namespace Melsano.Spa.Api.Users
{
    public class UserPermissionsResponse<TRoles,TRootRoles>
    {
        public IEnumerable<TRoles> Roles { get; set; }
        public IEnumerable<TRootRoles> RootRoles { get; set; }
    }
}
