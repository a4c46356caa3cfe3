/*
 * Carries an error whose code travels as a string under the JSON key "code". Callers read it as an
 * ErrorCodes value through Code, which is not serialized.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.BStamper.Api
{
    public class ErrorModel
    {
        [JsonProperty("code")]
        public string? CodeStr { get; set; }

        [JsonIgnore]
        public ErrorCodes Code {
            get
            {
                // Enum.TryParse accepts member names or numbers, so both "RoleMissing" and "20"
                // yield RoleMissing. Null text, or text that does not match case-sensitively,
                // falls back to Unknown.
                bool parsed = Enum.TryParse(CodeStr, out ErrorCodes parsedCode);
                if (!parsed)
                {
                    return ErrorCodes.Unknown;
                }
                return parsedCode;
            }
            set
            {
                // Stores the member name, for example "RoleMissing", so a code that is set reads
                // back unchanged through the getter.
                CodeStr = value.ToString();
            }
        }
        public string? Message { get; set; }
    }
}
