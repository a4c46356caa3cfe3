using System;
using System.Net.Http;
using Melsano.RestClient;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// An error answered by the TelreTo API, with the error model it sent.
    /// </summary>
    public class TelreToException : RestException
    {
        public ErrorModel Model { get; private set; }

        public TelreToException(HttpMethod verb, Uri uri, ErrorModel model)
            : base(model.Detail ?? model.Code, verb, uri)
        {
            Model = model;
        }
    }
}
