namespace Melsano.WebPKI.API {
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Http;
	using System.Linq;

	using Melsano.WebPki.CommonApi;

	/// <summary>
	/// Does Web requests respecting the client configuration and proxy settings.
	/// </summary>
	public class PkiHttpRequest {
		/// <summary>
		/// Default constructor
		/// </summary>
		public PkiHttpRequest() {
		}	

		/// <summary>
		/// Does an HTTP request.
		/// </summary>
		/// <param name="requestOptions">The context for the request</param>
		/// <param name="uri">The request URI</param>
		/// <param name="webProxy">Web proxy object</param>
		/// <param name="exception">WebException (if any) that was thrown while requesting the resource. The WebException Status may indicate some errors that
		/// was received from the server</param>
		/// <returns>The response</returns>
		public HttpWebResponse DoRequest(HttpRequestOptions requestOptions, Uri uri, IWebProxy webProxy, out WebException exception) {

			exception = null;

			// WebRequest.Create returns HttpWebRequest for http and https URIs, so the cast
			// assumes one of those schemes.
			HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);

			switch (requestOptions.Method) {
				case HttpMethods.Get:
					request.Method = HttpMethod.Get.Method;
					break;
				case HttpMethods.Post:
					request.Method = HttpMethod.Post.Method;
					break;
				default:
					// Only GET and POST are mapped; any other method fails before a request is
					// built.
					throw new WebPkiException("HTTP method '"+requestOptions.Method.ToString()+"' not supported", ErrorCodes.UnknownError);
			}

			// The same value, in milliseconds, bounds both waiting for the response and each read
			// or write on the streams.
			if (requestOptions.Timeout != null) {
				request.Timeout = requestOptions.Timeout.Value;
				request.ReadWriteTimeout = requestOptions.Timeout.Value;
			}

			if (requestOptions.ClientCertificate != null) {
				request.ClientCertificates.Add(requestOptions.ClientCertificate);
			}

			if (webProxy != null) {
				request.Proxy = webProxy;
				// With a proxy, credentials are sent on the first request instead of waiting for a
				// 401 or 407 challenge.
				request.PreAuthenticate = true;
			}

			if (requestOptions.Credentials != null) {
				request.Credentials = requestOptions.Credentials;
			}

			// Headers such as Accept, Content-Type or User-Agent must be set through their
			// HttpWebRequest properties; Headers.Add throws ArgumentException for them.
			if (requestOptions.Headers != null && requestOptions.Headers.Any()) {
				foreach (string header in requestOptions.Headers.Keys) {

					// Sets the headers directly when receive header key support by HttpWebRequest
					string headerValue = requestOptions.Headers[header];
					if (isProperty(header, "accept")) {
						request.Accept = headerValue;
					} else if (isProperty(header, "contenttype")) {
						request.ContentType = headerValue;
					} else if (isProperty(header, "connection")) {
						request.Connection = headerValue;
					} else if (isProperty(header, "date")) {
						// An unparseable date is dropped and the header is not sent.
						var dateValue = DateTime.MinValue;
						if (DateTime.TryParse(headerValue, out dateValue)) {
							request.Date = dateValue;
						}
					} else if (isProperty(header, "expect")) {
						request.Expect = headerValue;
					} else if (isProperty(header, "ifmodifiedsince")) {
						var ifModifiedSinceValue = DateTime.MinValue;
						if (DateTime.TryParse(headerValue, out ifModifiedSinceValue)) {
							request.IfModifiedSince = ifModifiedSinceValue;
						}
					} else if (isProperty(header, "referer")) {
						request.Referer = headerValue;
					} else if (isProperty(header, "transferencoding")) {
						request.TransferEncoding = headerValue;
					} else if (isProperty(header, "useragent")) {
						request.UserAgent = headerValue;
					} else {
						// Adds all other as header
						request.Headers.Add(header, headerValue);
					}
				}
			}

			HttpWebResponse response = null;

			try {

				// ContentLength must be set before GetRequestStream, because the length cannot be
				// changed once the stream is open.
				if (requestOptions.Method == HttpMethods.Post && requestOptions.Body != null) {
					request.ContentLength = requestOptions.Body.Length;
					using (Stream stream = request.GetRequestStream()) {
						stream.Write(requestOptions.Body, 0, requestOptions.Body.Length);
					}
				}

				response = (HttpWebResponse)request.GetResponse();
				
			} catch (WebException we) when (we.Response is HttpWebResponse) {
				// Due to some misunderstanding there is a WebException exposing a bad response 
				exception = we;
				// An HTTP error status such as 404 or 500 still yields a response; the caller gets
				// it along with the exception.
				response = (HttpWebResponse)we.Response;
			} catch (Exception e) {
				// On .NET plaform the HttpWebRequest throws HttpRequestException wrapping WebException
				// see: https://github.com/dotnet/standard/issues/580

				// To simplify the try/catch statements and block the exception propagation we catch it here
				HttpRequestException httpException = null;
				// The WebException can arrive wrapped in HttpRequestException, either alone or
				// inside an AggregateException.
				if (e is HttpRequestException) {
					httpException = e as HttpRequestException;
				}
				else if (e is AggregateException) {
					httpException = (e as AggregateException).InnerExceptions.FirstOrDefault(f => f is HttpRequestException) as HttpRequestException;
				}

				// Unwrapping succeeds only when the inner WebException carries an HTTP response;
				// every other failure is rethrown.
				if (httpException != null && httpException.InnerException is WebException && (httpException.InnerException as WebException).Response is HttpWebResponse) {
					exception = (httpException.InnerException as WebException);
					response = exception.Response as HttpWebResponse;
				} else {
					// Rethrow to not block unkown exception propagation
					throw;
				}
			}

			return response;
		}

		/// <summary>
		/// Compares the property name with a string, ignoring invalid chars
		/// </summary>
		/// <param name="propName">Property</param>
		/// <param name="str">String to compare</param>
		/// <returns>True if they match</returns>
		private bool isProperty(string propName, string str) {
			// Hyphens and underscores are removed before comparing, so "Content-Type" and
			// "content_type" both match "contenttype".
			return propName.Replace("-", string.Empty).Replace("_", string.Empty).Equals(str, StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
