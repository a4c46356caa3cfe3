/*
 * Three statuses, Pending, WrongPayer and Pass, each tagged with a short Code string; Pending is 0
 * and the default.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes
{
    public enum ElectronicSignaturePixAuthenticationStatus
    {
        [Code("PEND")]
        Pending,
        [Code("WPAY")]
        WrongPayer,
        [Code("PASS")]
        Pass,
    }
}
