/*
 * Groups a PdfMark with its rotation and mark type so they travel together.
 */
using System;
using iTextSharp.text.pdf.security;
using Melsano.Pki;
using Melsano.Pki.Pdf;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto;

public class PdfMarkDto
{
    public PdfMark Mark { get; set; }
    public PdfMarkRotation Rotation { get; set; }
    public PdfMarkType Type { get; set; }
}
