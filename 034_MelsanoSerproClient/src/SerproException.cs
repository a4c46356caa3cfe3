/*
 * Exception for failed API calls. It carries the HTTP verb, URI and status code, plus an optional
 * Violation decoded from a 422 body. The first constructor composes a descriptive message from
 * those parts. The second sets only status and violation, so Verb and Uri stay null and the base
 * message is the default Exception one.
 */
using Melsano.SerproClient.Api;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace Melsano.SerproClient
{
    public class SerproException : Exception
    {
        public HttpMethod Verb { get; private set; }
        public Uri Uri { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public Violation Violation { get; set; }

        /// <summary>
        /// Used by SerproUtil for any non-success response; content, when present, is appended to
        /// the message.
        /// </summary>
        public SerproException(HttpMethod verb, Uri uri, HttpStatusCode statusCode, string content = null, Exception innerException = null)
            : base(getMessage(verb, uri, statusCode, content), innerException)
        {
            Verb = verb;
            Uri = uri;
            StatusCode = statusCode;
        }

        public SerproException(HttpStatusCode statusCode, Violation violation)
        {
            StatusCode = statusCode;
            Violation = violation;
        }

        /// <summary>
        /// verb and uri are dereferenced, so both must be non-null. Example: a POST to the token
        /// URI returning 401 with body x gives "Serpro API error: action POST &lt;uri&gt; returned
        /// HTTP error Unauthorized.", then a new line and "Content: x". Empty or null content adds
        /// nothing.
        /// </summary>
        private static string getMessage(HttpMethod verb, Uri uri, HttpStatusCode statusCode, string content)
        {
            var message = $"Serpro API error: action {verb.Method} {uri.AbsoluteUri} returned HTTP error {statusCode}";

            if (!string.IsNullOrEmpty(content))
                message += $".{Environment.NewLine}Content: {content}";

            return message;
        }
    }
}
