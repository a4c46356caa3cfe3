/*
 * Currency enum with one member, BRL, tagged with Code "BRL".
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum CurrencyTypes
    {
        [Code("BRL")]
        BRL
    }
}
