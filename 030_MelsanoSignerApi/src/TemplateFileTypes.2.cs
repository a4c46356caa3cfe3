/*
 * Template source formats: Docx is 0 and Pdf is 1, each with a Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum TemplateFileTypes
    {
        [Code("DOCX")] Docx = 0,
        [Code("PDF")] Pdf = 1
    }
}
