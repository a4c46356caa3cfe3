/*
 * Three electronic signature types, each tagged with a three-letter Code attribute.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes;

public enum ElectronicSignatureTypes
{
    [Code("SSG")]
    SelfSigned,
    [Code("TST")]
    Timestamp,
    [Code("SMP")]
    Simple
}
