/*
 * A PDF mark together with its rotation and mark type.
 */
using Melsano.Pki.Pdf;

namespace Melsano.Signer.Site.Classes.Dto;

public class PdfMarkDto
{
    public PdfMark Mark { get; set; }
    public PdfMarkRotation Rotation { get; set; }
    public PdfMarkType Type { get; set; }
}
