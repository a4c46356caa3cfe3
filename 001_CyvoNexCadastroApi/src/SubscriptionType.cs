/*
 * Numbers the subscription kinds 1 and 2, each with a code; the value 0 names neither kind.
 */
using Melsano.DataAnnotations;

namespace CyvoNex.Cadastro.Api
{
    public enum SubscriptionType
    {
        [Code("CRT")] Cartorio = 1,
        [Code("EMP")] Empresa = 2,
    }
}
