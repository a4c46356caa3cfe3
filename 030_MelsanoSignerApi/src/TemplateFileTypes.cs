using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Docx is zero, so default(TemplateFileTypes) is Docx, code DOCX.
    /// </summary>
    public enum TemplateFileTypes
    {
        [Code("DOCX")]
        Docx,

        [Code("PDF")]
        Pdf,
        // Members the site uses that this version lacked (appended).
        Form,
        [Melsano.DataAnnotations.Code("TFP")]
        TEMPLATE_FILE_PDF
    }
}
