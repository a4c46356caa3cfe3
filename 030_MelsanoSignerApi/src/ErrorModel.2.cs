/*
 * Specializes the generic error model for ErrorCodes; ToString yields "CodeStr - Message", then
 * each Details entry on its own line, or nothing more when Details is null or empty.
 */
using Melsano.Spa.Api;
using System;
using System.Linq;

namespace Melsano.Signer.Api
{
    public class ErrorModel : ErrorModel<ErrorCodes>
    {
        public override string ToString()
        {
            var details = string.Empty;
            if(Details != null && Details.Count > 0)            
                details = Environment.NewLine + string.Join(Environment.NewLine, Details);
            return $"{CodeStr} - {Message}{details}";
        }

    }

}
