/*
 * Numeric event identifiers, holding a single value for a bad blob token.
 */
namespace Melsano.PdfService.Api
{
    public enum EventIds
    {
        BadBlobToken = 1
    }
}
