/*
 * Numbers the error causes, which cover blob tokens, file URLs, PDF validity, PDF/A profiles and
 * signed files.
 */
namespace Melsano.PdfService.Api
{
    public enum ErrorCodes
    {
        /// <summary>
        /// Zero is the enum's default value, so a code that is never set reads as Unknown.
        /// </summary>
        Unknown = 0,
        InvalidFile = 1,
        BadBlobToken = 2,
        ExpiredBlobToken = 3,
        BadFileUrl = 4,
        InvalidPdfFile = 5,
        UnsupportedPdfAProfile = 6,
        UnknownPdfAProfile = 7,
        SignedPdfDetected = 8
    }
}
