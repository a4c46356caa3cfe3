/*
 * Exception for a 400 response carrying per-field validation errors; it keeps the list and lists
 * each error in the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Melsano.RestClient
{
    public class RestValidationErrorException : RestException
    {
        public List<RestValidationErrorItem> ValidationErrors { get; set; }

        public RestValidationErrorException(HttpMethod verb, Uri uri, RestValidationErrorModel model)
            : base(formatErrorMessage(verb, uri, model), verb, uri)
        {
            this.ValidationErrors = model.ValidationErrors;
        }

        /// <summary>
        /// Each item becomes a line such as "- Email: is required", joined with CRLF after the
        /// header line; the list must be non-null, which CheckResponse ensures before constructing.
        /// </summary>
        private static string formatErrorMessage(HttpMethod verb, Uri uri, RestValidationErrorModel model)
        {
            return string.Format("REST action {0} {1} returned validation error(s):\r\n{2}", 
                verb, uri, 
                string.Join("\r\n", model.ValidationErrors.Select(e => string.Format("- {0}: {1}", e.Field, e.Error)).ToArray()));
        }
    }
}
