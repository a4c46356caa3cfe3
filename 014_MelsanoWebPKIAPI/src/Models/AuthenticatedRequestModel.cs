using Melsano.Pki;

namespace Melsano.WebPki.CommonApi {

    public class AuthenticatedRequestModel {
		public string Url { get; set; } // Url to request
		public HttpMethods Method { get; set; } // GET, POST, etc...
		public byte[] CertificateThumbprint { get; set; } // thumbprint of the user certificate to authenticate
		public System.Collections.Generic.Dictionary<string,string> Headers { get; set; } // request headers
		public string Body { get; set; } // body as text
		/// <summary>
		/// Seconds; null leaves the timeout unset.
		/// </summary>
		public int? Timeout { get; set; } // timeout in secs
	}
}
