/*
 * Holds the settings for one HTTP request: the target address, an optional client certificate,
 * headers, credentials, the method, the body bytes and an optional timeout that is unset when
 * null.
 */
using Melsano.WebPki.CommonApi;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.WebPkiCore.Clients
{
    public class HttpRequestOptions
    {
        public Uri Uri { get; set; }

        public X509Certificate2 ClientCertificate { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        public ICredentials Credentials { get; set; }

        public HttpMethods Method { get; set; }

        public byte[] Body { get; set; }

        public int? Timeout { get; set; }
    }
}
