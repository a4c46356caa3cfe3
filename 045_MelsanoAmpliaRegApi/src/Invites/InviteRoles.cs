/*
 * Groups the subscription Roles and the RootRoles that an invite grants.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Invites
{
    public class InviteRoles
    {
        public IEnumerable<Roles> Roles { get; set; }
        public IEnumerable<RootRoles> RootRoles { get; set; }
    }
}
