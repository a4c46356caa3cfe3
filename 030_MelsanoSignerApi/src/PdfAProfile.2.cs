/*
 * PDF/A profiles numbered implicitly 0 to 10 by position, so inserting one renumbers every member
 * after it. Each Code pairs the part number with a level letter.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum PdfAProfile
    {
        [Code("1A")] PdfA1a,
        [Code("1B")] PdfA1b,
        [Code("2A")] PdfA2a,
        [Code("2B")] PdfA2b,
        [Code("2U")] PdfA2u,
        [Code("3A")] PdfA3a,
        [Code("3B")] PdfA3b,
        [Code("3U")] PdfA3u,
        [Code("4")] PdfA4,
        [Code("4E")] PdfA4e,
        [Code("4F")] PdfA4f
    }
}
