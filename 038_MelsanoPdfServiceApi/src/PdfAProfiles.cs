/*
 * Lists the PDF/A profiles by part and conformance level, numbered from 1 with no member at 0.
 */
namespace Melsano.PdfService.Api
{
    public enum PdfAProfiles
    {
        PdfA1a = 1,
        PdfA1b = 2,
        PdfA2a = 3,
        PdfA2b = 4,
        PdfA2u = 5,
        PdfA3a = 6,
        PdfA3b = 7,
        PdfA3u = 8,
        PdfA4 = 9,
        PdfA4e = 10,
        PdfA4f = 11
    }
}
