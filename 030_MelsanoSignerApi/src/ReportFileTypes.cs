using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Melsano.Signer.Api
{
    /// <summary>
    /// No explicit values or codes; numbers follow declaration order starting at zero.
    /// </summary>
    public enum ReportFileTypes
    {
        Xlsx,
        Csv,
        Pdf,
        // Members the site uses that this version lacked (appended).
        Excel
    }
}
