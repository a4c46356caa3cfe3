/*
 * Wraps an ErrorModel in a RestException, copying its code, text code and message into properties
 * and keeping the model itself for callers.
 */
using System;
using System.Net.Http;
using Melsano.RestClient;
using Melsano.Signer.Api;

namespace Melsano.Signer.Client
{
    public class SignerApiException : RestException
    {
        public string CodeStr { get; private set; }
        public ErrorCodes Code { get; private set; }
        public string ErrorMessage { get; private set; }
        public ErrorModel Error { get; set; }

        /// <summary>
        /// The base constructor gets no inner exception, so the model's fields are the only detail
        /// carried.
        /// </summary>
        public SignerApiException(HttpMethod verb, Uri uri, ErrorModel errorModel)
            : base(formatMessage(errorModel), verb, uri, null)
        {
            this.CodeStr = errorModel.CodeStr;
            this.Code = errorModel.Code;
            this.ErrorMessage = errorModel.Message;
            this.Error = errorModel;
        }

        static string formatMessage(ErrorModel errorModel)
        {
            // Concatenation uses the model's ToString, so the message text follows that method.
            return "Signer API error " + errorModel;
        }
    }
}
