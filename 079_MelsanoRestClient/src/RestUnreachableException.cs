/*
 * Thrown when no HTTP response was obtained, such as after a network failure or timeout, with the
 * cause as the inner exception.
 */
using System;
using System.Net.Http;

namespace Melsano.RestClient
{
    public class RestUnreachableException : RestException
    {
        public RestUnreachableException(HttpMethod verb, Uri uri, Exception innerException) :
            base(string.Format("REST action {0} {1} is unreachable", verb, uri), verb, uri, innerException) 
        { 
        }
    }
}
