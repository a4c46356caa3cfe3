/*
 * Turns an error body returned by the audit API into an exception that keeps the request verb and
 * URI along with the parsed code and message.
 */
using System;
using System.Net.Http;
using Melsano.Audit.Api;
using Melsano.RestClient;

namespace Melsano.Audit.Client
{
    public class AuditException : RestException
    {
        public string CodeStr { get; private set; }

        public ErrorCodes Code { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// errorModel must not be null, because it is dereferenced while the base message is being
        /// built.
        /// </summary>
        public AuditException(HttpMethod verb, Uri uri, ErrorModel errorModel)
            : base($"Audit API error {errorModel.CodeStr}: {errorModel.Message}", verb, uri)
        {
            this.CodeStr = errorModel.CodeStr;
            this.Code = errorModel.Code;
            this.ErrorMessage = errorModel.Message;
        }
    }
}
