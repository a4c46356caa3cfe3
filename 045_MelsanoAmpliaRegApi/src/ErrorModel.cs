/*
 * Error payload whose code is serialized only as the raw "code" string. The JSON-ignored Code
 * property converts that string to and from ErrorCodes.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaReg.Api
{
    public class ErrorModel
    {
        [JsonProperty("code")]
        public string CodeStr { get; set; }

        [JsonIgnore]
        public ErrorCodes Code
        {
            get {
                // A null or unrecognized code string yields ErrorCodes.Unknown instead of
                // throwing, while CodeStr still keeps the original text.
                if (!Enum.TryParse<ErrorCodes>(CodeStr, out var result))
                {
                    return ErrorCodes.Unknown;
                }
                return result;
            }
            set
            {
                CodeStr = value.ToString();
            }
        }

        public string Message { get; set; }
    }
}
