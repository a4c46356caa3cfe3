/*
 * Whether initials are off, optional or required, numbered 0 to 2, each with a Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum SignatureInitialsModes
    {
        [Code("NON")] None = 0,
        [Code("OPT")] Optional = 1,
        [Code("REQ")] Required = 2
    }
}
