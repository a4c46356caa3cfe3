/*
 * Base of the exceptions thrown by the REST client; it records the HTTP verb and full request URI
 * alongside the message and optional inner exception.
 */
using System;
using System.Linq;
using System.Net.Http;

namespace Melsano.RestClient
{
    /// <summary>
    /// Represents a non-success response from a REST call.
    /// </summary>
    public abstract class RestException : Exception
    {
        public HttpMethod Verb { get; private set; }

        public Uri Uri { get; private set; }

        public RestException(string message, HttpMethod verb, Uri uri, Exception innerException = null)
            : base(message, innerException)
        {
            this.Verb = verb;
            this.Uri = uri;
        }
    }
}
