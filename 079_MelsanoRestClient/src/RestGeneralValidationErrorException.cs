/*
 * Exception for a 400 response that carried a single GeneralError string instead of per-field
 * errors; the string is kept in ValidationError and appended to the message after "returned
 * general validation error:".
 */
using System;
using System.Net.Http;

namespace Melsano.RestClient
{
    public class RestGeneralValidationErrorException : RestException
    {
        public string ValidationError { get; set; }

        public RestGeneralValidationErrorException(HttpMethod verb, Uri uri, string validationError)
            : base(formatErrorMessage(verb, uri, validationError), verb, uri)
        {
            this.ValidationError = validationError;
        }

        private static string formatErrorMessage(HttpMethod verb, Uri uri, string validationError)
        {
            return string.Format("REST action {0} {1} returned general validation error: {2}", verb, uri, validationError);
        }
    }
}
