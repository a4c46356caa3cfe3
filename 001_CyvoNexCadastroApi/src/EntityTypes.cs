/*
 * Numbers entity kinds from 1 to 6, each tagged with a three-letter code. The codes SUB and EMP
 * also occur in other enums, so a code only identifies a member within its own enum.
 */
using Melsano.DataAnnotations;

namespace CyvoNex.Cadastro.Api
{
    public enum EntityTypes
    {
        [Code("SUB")] Subscription = 1,
        [Code("USR")] User = 2,
        [Code("APP")] Application = 3,
        [Code("INV")] Invite = 4,
        [Code("CAR")] Cartorio = 5,
        [Code("EMP")] Empresa = 6,
    }
}
