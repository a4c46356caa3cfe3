/*
 * Names the front and back of a scanned document, coded FRT and BCK. The same prefixes open the
 * side-specific failure codes.
 */
using Melsano.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.TelreTo.Site.Classes
{
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "<Pending>")]
    public enum FaceTecIdScanDocumentSides
    {
        [Code("FRT")]
        Front = 1,
        [Code("BCK")]
        Back = 2
    }
}
