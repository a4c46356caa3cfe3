/*
 * Disabled is 0, so an unset value is Disabled; each has a Code.
 */
using Grant.Id.Api.Attributes;

namespace Grant.Id.Api
{
    public enum AuthFactorMode
    {
        [Code("D")] Disabled = 0,
        [Code("O")] One,
        [Code("A")] All
    }
}
