/*
 * Numbers root-level roles explicitly from 1 to 4, each with a Portuguese display description.
 */
using System.ComponentModel;

namespace CyvoNex.Cadastro.Api
{
    public enum RootRoles
    {
        [Description("Administrador")] Owner = 1,
        [Description("Contribuidor")] Contributor = 2,
        [Description("Observador")] Reader = 3,
        [Description("Autoridade")] Authority = 4,
    }
}
