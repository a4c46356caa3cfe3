/*
 * Signature levels rising from None at 0 to Qualified at 3, each with a Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum SignatureTypes
    {
        [Code("NONE")] None = 0,
        [Code("SIMP")] Simple = 1,
        [Code("ADV")] Advanced = 2,
        [Code("QFD")] Qualified = 3
    }
}
