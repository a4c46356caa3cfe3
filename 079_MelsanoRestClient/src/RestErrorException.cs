/*
 * Carries the HTTP status and server message of a failed REST call. It formats both, together with
 * the verb and URI, into the exception message.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Melsano.RestClient
{
    public class RestErrorException : RestException
    {
        public HttpStatusCode StatusCode { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Built for a non-success response that no more specific exception covers; the error message may be null.
        /// </summary>
        public RestErrorException(HttpMethod verb, Uri uri, HttpStatusCode statusCode, string errorMessage)
            : base(formatErrorMessage(verb, uri, statusCode, errorMessage), verb, uri)
        {
            this.StatusCode = statusCode;
            this.ErrorMessage = errorMessage;
        }

        private static string formatErrorMessage(HttpMethod verb, Uri uri, HttpStatusCode statusCode, string errorMessage)
        {
            // With no message, the text ends after the status. For example, a 404 reads "returned
            // status code 404 (NotFound)". Otherwise ": " and the message are appended.
            if (string.IsNullOrEmpty(errorMessage))
            {
                return string.Format("REST action {0} {1} returned status code {2} ({3})", verb, uri, (int)statusCode, statusCode);
            }
            return string.Format("REST action {0} {1} returned status code {2} ({3}): {4}", verb, uri, (int)statusCode, statusCode, errorMessage);
        }
    }
}
