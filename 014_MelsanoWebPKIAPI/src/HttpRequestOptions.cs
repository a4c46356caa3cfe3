/*
 * Carries the settings of one outgoing request (client certificate, headers, credentials, method,
 * body and timeout) as plain get/set properties with no checks or defaults.
 */
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPKI.API {
    public class HttpRequestOptions {

        private X509Certificate2 _clientCertificate;

        public X509Certificate2 ClientCertificate {
            get { return _clientCertificate; }
            set { _clientCertificate = value; }
        }

        private Dictionary<string, string> _headers;

        public Dictionary<string, string> Headers {
            get { return _headers; }
            set { _headers = value; }
        }

        private ICredentials _credentials;

        public ICredentials Credentials {
            get { return _credentials; }
            set { _credentials = value; }
        }

        private Melsano.WebPki.CommonApi.HttpMethods _method;

        public Melsano.WebPki.CommonApi.HttpMethods Method {
            get { return _method; }
            set { _method = value; }
        }

        /// <summary>
        /// The setter stores the array reference it is given, so later changes to that array are
        /// seen through Body.
        /// </summary>
        private byte[] _body;
        public byte[] Body {
            get { return _body; }
            set { _body = value; }
        }
        /// <summary>
        /// Nullable, so the timeout can be left unset instead of holding a number.
        /// </summary>
        private int? _timeout;

        public int? Timeout {
            get { return _timeout; }
            set { _timeout = value; }
        }

        
    }
}
