/*
 * Error payload over the shared ErrorModel base keyed by ErrorCodes, with a readable text form.
 */
using System;

namespace Melsano.Signer.Api
{
    public class ErrorModel : Spa.Api.ErrorModel<ErrorCodes>
    {
        /// <summary>
        /// Yields "CodeStr - Message", then each Details entry on its own line; a null or empty
        /// Details adds nothing.
        /// </summary>
        public override string ToString()
        {
            string extra = string.Empty;

            if (Details != null && Details.Count > 0)
                extra = $"{Environment.NewLine}{string.Join(Environment.NewLine, Details)}";
            return $"{CodeStr} - {Message}{extra}";
        }

    }
}
