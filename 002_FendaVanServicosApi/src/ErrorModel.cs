/*
 * Error payload whose code travels as the JSON string "code"; the ignored Code property parses
 * that string on each read, giving ErrorCodes.Unknown for null or unmatched text.
 */
using Newtonsoft.Json;
using System;

namespace FendaVan.Servicos.Api
{
    public class ErrorModel
    {
        [JsonProperty("code")]
        public string CodeStr { get; set; }

        [JsonIgnore]
        public ErrorCodes Code
        {
            get
            {
                if (!Enum.TryParse(CodeStr, out ErrorCodes c))
                    return ErrorCodes.Unknown;
                return c;
            }
            set { CodeStr = value.ToString(); }

        }

        public string Message { get; set; }
    }
}
