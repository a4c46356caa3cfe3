/*
 * Exception carrying the parsed ErrorModel, whose ToString text becomes the message passed to
 * RestException.
 */
using System;
using System.Net.Http;
using Melsano.RestClient;

namespace Melsano.NFEio.Client
{
    public class NFEioClientException : RestException
    {
        public ErrorModel Error { get; private set; }

        /// <summary>
        /// error must not be null, because error.ToString() runs in the base call before the body.
        /// </summary>
        public NFEioClientException(HttpMethod verb, Uri uri, ErrorModel error)
            : base(error.ToString(), verb, uri)
        {
            Error = error;
        }
    }
}
