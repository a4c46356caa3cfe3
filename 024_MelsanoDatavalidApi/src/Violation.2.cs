/*
 * Carries one reported violation as raw Code text with Property and Message; CodeEnum derives a
 * typed code from Code on each read and is kept out of JSON.
 */
using System;
using Newtonsoft.Json;using Melsano.Datavalid.Api;

namespace Melsano.Datavalid.Api
{
    public class Violation
    {
        public string Code { get; set; }

        [JsonIgnore]
        public ViolationCode? CodeEnum 
        {
            get
            {
                // TryParse matches member names case-sensitively: "DV012" gives DV012, while
                // "DV015", "dv012" or an empty Code gives null. A numeric string such as "3" also
                // parses, to DV012.
                if (!String.IsNullOrEmpty(Code) && Enum.TryParse(Code, out ViolationCode violationCodeEnum))
                {
                    return violationCodeEnum;
                }

                return null;
            }
        }

        public string Property { get; set; }
        public string Message { get; set; }
    }
}
