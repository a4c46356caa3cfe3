/*
 * Receipt file formats: Pdf is 0 and Xml is 1, each with a Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum ReceiptMimeTypes
    {
        [Code("PDF")] Pdf = 0,
        [Code("XML")] Xml = 1        
    }
}
