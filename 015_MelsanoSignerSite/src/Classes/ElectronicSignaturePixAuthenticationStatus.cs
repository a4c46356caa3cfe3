/*
 * Pix authentication statuses with explicit values 0 to 2, each tagged with a four-letter Code.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes;

public enum ElectronicSignaturePixAuthenticationStatus
{
    [Code("PEND")]
    Pending = 0,
    [Code("WPAY")]
    WrongPayer = 1,
    [Code("PASS")]
    Pass = 2
}
