/*
 * Three electronic signature types, each paired with a three-letter Code attribute value.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes
{
    public enum ElectronicSignatureTypes
    {
        [Code("SSG")]
        SelfSigned,
        [Code("TST")]
        Timestamp,
        [Code("SMP")]
        Simple
    }
}
