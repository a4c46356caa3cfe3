/*
 * Numbers permissions explicitly from 1 to 8, so reordering the members keeps each one's value.
 */
using System.Linq;

namespace CyvoNex.Cadastro.Api
{
    public enum Permissions
    {
        Read = 1,
        Write = 2,
        ManageAgents = 3,
        HangfireAccess = 4,
        Lookup = 5,
        ViewChildRoles = 6,
        RegisterUser = 7,
        GerenciarBackoffice = 8,
    }
}
