/*
 * Carries the method, URI and status of a failed HTTP call, with a message that includes the
 * response body when there is one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Melsano.Datavalid.Api;

namespace Melsano.Datavalid.Client
{

    public class DatavalidException : Exception
    {
        public HttpMethod Verb { get; private set; }

        public Uri Uri { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Populated when if an HTTP 422 Unprocessable Entity error is returned.
        /// </summary>
        public List<Violation> Violations { get; set; }
        
        public DatavalidException(HttpMethod verb, Uri uri, HttpStatusCode statusCode, string content = null, Exception innerException = null)
            : base(
                getMessage(verb, uri, statusCode, content), innerException)
        {
            Verb = verb;
            Uri = uri;
            StatusCode = statusCode;
        }

        /// <summary>
        /// A POST that got 422 with a body yields "Datavalid error: action POST &lt;uri&gt;
        /// returned HTTP error UnprocessableEntity." followed by a new line and "Content: " with
        /// the body; a null or empty body ends the message at the status name, with no period.
        /// </summary>
        private static string getMessage(HttpMethod verb, Uri uri, HttpStatusCode statusCode, string content)
        {
            string msg = $"Datavalid error: action {verb.Method} {uri.AbsoluteUri} returned HTTP error {statusCode}";
            if (!string.IsNullOrEmpty(content))
            {
                msg += "." + Environment.NewLine + "Content: " + content;
            }

            return msg;
        }
    }

}
