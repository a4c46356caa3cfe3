/*
 * Two document file types, each tagged with a short Code attribute string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes
{
    public enum DocumentFileTypes
    {
        [Code("RES")]
        Result,
        [Code("ENP")]
        EnvelopePart
    }
}
