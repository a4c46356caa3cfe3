/*
 * Error payload whose code travels in JSON as the string "code" and is read as the TErrorCodes
 * enum through Code. A missing or unparsable string falls back to the Unknown member, converted by
 * name from CommonErrorCodes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melsano.Spa.Api
{
    public class ErrorModel<TErrorCodes>
    {
        [JsonProperty("code")]
        public string CodeStr { get; set; }

        [JsonIgnore]
        public TErrorCodes Code 
        {
            get
            {
                try
                {
                    // Enum.Parse also accepts numeric strings, so "7" parses even if no member has
                    // value 7.
                    return (TErrorCodes)Enum.Parse(typeof(TErrorCodes), CodeStr);
                }
                catch
                {
                    // Throws InvalidOperationException if TErrorCodes has no member named Unknown.
                    return CommonErrorCodes.Unknown.TransformEnum<CommonErrorCodes, TErrorCodes>();
                }
            }
            set
            {
                CodeStr = value.ToString();
            }
        }

        public string Message { get; set; }
        public Dictionary<string, string> Details { get; set; }
    }
}
