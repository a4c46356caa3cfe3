/*
 * Error body whose code is read from the JSON property code.
 */
using Newtonsoft.Json;

namespace Melsano.PdfService.Api
{
    public class ErrorModel
    {
        [JsonProperty("code")]
        public string CodeStr { get; set; }
    }
}
