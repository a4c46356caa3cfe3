/*
 * Defines the exceptions for trust service failures. Every type records the service, and those
 * raised from HTTP calls also record the method and request URL. The leaf types build their own
 * messages for unreachable services, rejected client credentials or passwords, error status codes
 * and denied signatures.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Melsano.Pki.BrazilTrustServices {

	public class TrustServiceException : Exception {

		public TrustServiceName Service { get; }

		/// <summary>
		/// Keeping Service as a property lets callers tell which service failed without parsing the
		/// message.
		/// </summary>
		public TrustServiceException(string message, TrustServiceName service, Exception innerException = null) : base(message, innerException) {
			this.Service = service;
		}

	}

	public class TrustServiceHttpException : TrustServiceException {

		public HttpMethod HttpMethod { get; }
		public string RequestUrl { get; }

		/// <summary>
		/// Subclasses pass a ready-made message; this type only stores the method and URL for
		/// callers to inspect.
		/// </summary>
		public TrustServiceHttpException(string message, TrustServiceName service, HttpMethod httpMethod, string requestUrl, Exception innerException = null) : base(message, service, innerException) {
			this.HttpMethod = httpMethod;
			this.RequestUrl = requestUrl;
		}

	}

	public class TrustServiceUnreachableException : TrustServiceHttpException {

		public TrustServiceUnreachableException(TrustServiceName service, HttpMethod httpMethod, string requestUrl, Exception innerException = null)
				: base($"Could not reach trust service '{service}' action {httpMethod} {requestUrl}", service, httpMethod, requestUrl, innerException) {
		}

	}

	public class TrustServiceBadClientCredentialsException : TrustServiceHttpException {

		/// <summary>
		/// When given, the service's response text is appended after a colon, for example ending in
		/// "...ClientSecret): invalid_client".
		/// </summary>
		public TrustServiceBadClientCredentialsException(TrustServiceName service, HttpMethod httpMethod, string requestUrl, Exception innerException = null, string response = null)
				: base($"Trust service '{service}' rejected the client credentials presented (check your ClientId and ClientSecret)" + ((response != null) ? $": {response}" : string.Empty), service, httpMethod, requestUrl, innerException) {
		}

	}

	public class TrustServiceBadPasswordException : TrustServiceHttpException {

		/// <summary>
		/// Unlike the credentials exception, this one takes no response text, so its message is
		/// fixed apart from the service name.
		/// </summary>
		public TrustServiceBadPasswordException(TrustServiceName service, HttpMethod httpMethod, string requestUrl, Exception innerException = null)
				: base($"Trust service '{service}' rejected the user password presented", service, httpMethod, requestUrl, innerException) {
		}

	}

	public class TrustServiceHttpErrorException : TrustServiceHttpException {

		public HttpStatusCode StatusCode { get; }
		public string Response { get; }

		/// <summary>
		/// StatusCode and Response stay available on their own, even though the message also embeds
		/// both.
		/// </summary>
		public TrustServiceHttpErrorException(TrustServiceName service, HttpMethod httpMethod, string requestUrl, HttpStatusCode statusCode, string response, Exception innerException = null)
				: base($"Trust service '{service}' action {httpMethod} {requestUrl} responded with error code {statusCode}: {response}", service, httpMethod, requestUrl, innerException) {
			this.StatusCode = statusCode;
			this.Response = response;
		}

	}

	public class TrustServiceSignatureForbiddenException : TrustServiceHttpException {

		public string Reason { get; }

		/// <summary>
		/// The reason is kept only in Reason; the message is the same for every denial.
		/// </summary>
		public TrustServiceSignatureForbiddenException(TrustServiceName service, HttpMethod httpMethod, string requestUrl, string reason, Exception innerException = null)
				: base($"Trust service '{service}' did not allow the user to perform the signature", service, httpMethod, requestUrl, innerException) {
			this.Reason = reason;
		}

	}

}
