/*
 * Reasons a PDF/A policy check fails; zero is not a member.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum PdfAPolicyFailures
    {
        InvalidPdfFile = 1,
        NonCompliantFile = 2,
        ConversionFailed = 3,
    }
}
