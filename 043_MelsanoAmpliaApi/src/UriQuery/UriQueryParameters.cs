/*
 * Base of parsed app URI results, holding the API endpoint given at construction.
 */
using System;

namespace Melsano.Amplia.Api.UriQuery
{
    public class UriQueryParameters
    {
        public Uri Endpoint { get; private set; }

        public UriQueryParameters(Uri endpoint)
        {
            this.Endpoint = endpoint;
        }
    }
}
