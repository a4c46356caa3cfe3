/*
 * Splits granted roles into Roles and RootRoles lists; either may be null if left unset.
 */
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Invites
{
    public class InviteRoles
    {
        public IEnumerable<Roles> Roles { get; set; }
        public IEnumerable<RootRoles> RootRoles { get; set; }
    }
}
