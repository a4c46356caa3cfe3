/*
 * Holds the settings for one HTTP request as plain mutable properties: method, body bytes,
 * credentials, client certificate, content and accept types, authorization scheme and parameter,
 * extra headers and an expect-continue switch. No property checks its input. Until set, each
 * reference property is null, AvoidExpectContinue is false and Method is the default value of
 * HttpMethods.
 */
namespace Melsano.Pki {
	internal class WebRequestOptions {
		private HttpMethods _Method;
		private byte[] _Body;
		private System.Net.ICredentials _Credentials;
		private System.Security.Cryptography.X509Certificates.X509Certificate2 _ClientCertificate;
		private string _ContentType;
		private string _Accept;
		private string _AuthorizationScheme;
		private string _AuthorizationParameter;
		private System.Collections.Generic.Dictionary<string, string> _CustomHeaders;
		private bool _AvoidExpectContinue;

		public WebRequestOptions() {
		}

		public HttpMethods Method {
			get {
				return _Method;
			}
			set {
				_Method = value;
			}
		}

		/// <summary>
		/// The array reference is kept as given, not copied, so later changes to the caller's array
		/// show through here.
		/// </summary>
		public byte[] Body {
			get {
				return _Body;
			}
			set {
				_Body = value;
			}
		}

		public System.Net.ICredentials Credentials {
			get {
				return _Credentials;
			}
			set {
				_Credentials = value;
			}
		}

		public System.Security.Cryptography.X509Certificates.X509Certificate2 ClientCertificate {
			get {
				return _ClientCertificate;
			}
			set {
				_ClientCertificate = value;
			}
		}

		public string ContentType {
			get {
				return _ContentType;
			}
			set {
				_ContentType = value;
			}
		}

		public string Accept {
			get {
				return _Accept;
			}
			set {
				_Accept = value;
			}
		}

		public string AuthorizationScheme {
			get {
				return _AuthorizationScheme;
			}
			set {
				_AuthorizationScheme = value;
			}
		}

		public string AuthorizationParameter {
			get {
				return _AuthorizationParameter;
			}
			set {
				_AuthorizationParameter = value;
			}
		}

		/// <summary>
		/// The setter keeps the caller's dictionary object itself, so later changes to that
		/// dictionary show through this property.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, string> CustomHeaders {
			get {
				return _CustomHeaders;
			}
			set {
				_CustomHeaders = value;
			}
		}

		public bool AvoidExpectContinue {
			get {
				return _AvoidExpectContinue;
			}
			set {
				_AvoidExpectContinue = value;
			}
		}
	}
}
