/*
 * Exception for an API error, carrying the HTTP verb and URI of the request together with the
 * error code and message parsed from the response.
 */
using Melsano.RestClient;
using Melsano.Scanner.Api;
using System;
using System.Net.Http;

namespace Melsano.Scanner.Client
{
    /// <summary>
    /// Represents an API error target at a specific HTTP verb and URL
    /// </summary>
    public class ScannerException : RestException
    {
        public string CodeStr { get; private set; }

        public ErrorCodes Code { get; private set; }

        public string ErrorMessage { get; private set; }

        public ScannerException(HttpMethod verb, Uri uri, ErrorModel errorModel)
            : base(formatMessage(errorModel), verb, uri, null)
        {
            this.CodeStr = errorModel.CodeStr;
            this.Code = errorModel.Code;
            this.ErrorMessage = errorModel.Message;
        }

        /// <summary>
        /// Builds the exception message from the code string and message; for example CodeStr
        /// "NotFound" and Message "missing" give "Scanner API error NotFound: missing".
        /// </summary>
        private static string formatMessage(ErrorModel errorModel) =>
            "Scanner API error " + errorModel.CodeStr + ": " + errorModel.Message;
    }
}
