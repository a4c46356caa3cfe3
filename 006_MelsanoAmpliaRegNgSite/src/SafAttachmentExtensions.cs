/*
 * Picks a MIME type for a SAF attachment from the leading bytes of its conteudo array.
 */
using System;
using Melsano.SafClient;
namespace Melsano.AmpliaRegNg.Site;

public static class SafAttachmentExtensions
{
    public static string GetContentType(this TAnexo attachment)
    {
        // PDF: %PDF
        // JPG: ÿ Ø ÿ
        // PNG:  ‰  P  N  G CR LF SUB LF

        var content = attachment.conteudo.AsSpan();
        if (content.StartsWith(PdfSignature))
            return "application/pdf";

        if (content.StartsWith(JpegSignature))
            return "image/jpeg";

        if (content.StartsWith(PngSignature))
            return "image/png";

        // Content matching none of the three signatures, including content shorter than them,
        // falls back here.
        return "application/octet-stream";
    }

    static readonly byte[] PdfSignature = [0x25, 0x50, 0x44, 0x46];
    static readonly byte[] JpegSignature = [0xFF, 0xD8, 0xFF];
    static readonly byte[] PngSignature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
}
