/*
 * Carries an error reply from the API and formats it as one text, with a fixed list of known error
 * codes. The code string is the only form that goes through JSON: the "code" property maps to
 * CodeStr. The typed Code is ignored by the serializer and must be filled in separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Melsano.Cloudhub.Api
{
    public class ErrorModel
    {
        [JsonProperty("code")]
        public string CodeStr { get; set; }
        [JsonIgnore]
        public ErrorCodes Code { get; set; }
        public string? Message { get; set; }
        public Dictionary<string, string>? Details { get; set; }

        /// <summary>
        /// Builds "code - message", then each detail on its own line. string.Join formats each pair
        /// as "[key, value]". For example, Details {"uri": "bad"} adds a new line holding "[uri,
        /// bad]". A null or empty Details adds nothing.
        /// </summary>
        public override string ToString()
        {
            string details = string.Empty;
            if (Details != null && Details.Count > 0)
            {
                details = Environment.NewLine + string.Join(Environment.NewLine, Details);
            }
            return CodeStr + " - " + Message + details;
        }
    }

    public enum ErrorCodes
    {
        /*0*/Unknown,
        /*1*/InvalidRedirectUri,
        /*2*/UnauthorizedRedirectUri,
        /*3*/DigestAlgorithmNameOrOidIsRequired,
        /*4*/InvalidDigestAlgorithm,
        /*5*/SessionInvalidOrAlreadyUsed,
        /*6*/ServiceNotFound,
        /*7*/IdentifierRequiredToDiscover,
    }
}
