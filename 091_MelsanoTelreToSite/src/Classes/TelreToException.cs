/*
 * An exception carrying an API ErrorCodes value and an optional detail text, which GetModel turns
 * into an API ErrorModel. The message always starts with "TELRETO error:" followed by the code
 * name, plus the detail in parentheses when there is one.
 */
using Melsano.CommonWebApi;
using Melsano.DataAnnotations;
using Melsano.TelreTo.Api;
using System;
using System.Web;
using API = Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes
{
    public class TelreToException : Exception
    {
        public ErrorCodes ErrorCode { get; set; }
        public string Detail { get; set; }

        public TelreToException(ErrorCodes errorCode, string detail=null, Exception innerException=null)
            : base(formatExceptionMessage(errorCode, detail), innerException)
        {
            this.ErrorCode = errorCode;
            this.Detail = detail;
        }
        public static TelreToException Create(ErrorCodes errorCode, string detailFormat, params object[] detailArgs)
        {
            // Braces in detailFormat must match detailArgs, or string.Format throws. For example,
            // Create(EmptySecurityContext, "context {0} is empty", id) gives the message "TELRETO
            // error: EmptySecurityContext (context <id> is empty)".
            var detail = string.Format(detailFormat, detailArgs);
            return new TelreToException(errorCode, detail, null);
        }
        private static string formatExceptionMessage(ErrorCodes errorCode, string detail)
        {
            // A null, empty or blank detail leaves out the part in parentheses.
            if (string.IsNullOrWhiteSpace(detail))
            {
                return string.Format("TELRETO error: {0}", errorCode);
            }
            else
            {
                return string.Format("TELRETO error: {0} ({1})", errorCode, detail);
            }
        }

        /// <summary>
        /// Code is the enum name. Message already contains the code and detail, so when Detail is
        /// set it appears in both Message and Detail.
        /// </summary>
        public API.ErrorModel GetModel()
        {
            return new API.ErrorModel()
            {
                Code = this.ErrorCode.ToString(),
                Message = this.Message,
                Detail = this.Detail
            };
        }
    }
}
