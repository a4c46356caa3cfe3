/*
 * Two document file types, each tagged with a three-letter Code attribute.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes;

public enum DocumentFileTypes
{
    [Code("RES")]
    Result,
    [Code("ENP")]
    EnvelopePart
}
