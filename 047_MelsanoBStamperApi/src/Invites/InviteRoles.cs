/*
 * Groups the subscription Roles and RootRoles for an invite; neither property is declared
 * nullable.
 */
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Invites
{
    public class InviteRoles
    {
        public IEnumerable<Roles> Roles { get; set; }
        public IEnumerable<RootRoles> RootRoles { get; set; }
    }
}
