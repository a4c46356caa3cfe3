/*
 * Extends WebClient so that each request it creates gets the settings from one WebRequestOptions.
 * HTTP(S) requests receive the client certificate, credentials, content type, Accept,
 * Authorization, custom headers, the POST method and the request body. For any other scheme, each
 * of those options that is set raises NotSupportedException, and so does any method other than
 * GET. The options object is required and is reapplied to every request.
 */
using System;
using System.Net;
using System.IO;

namespace Melsano.Pki.Util
{
	/// <summary>
	/// WebClient, which adds support for client certificates, authentication, custom headers and POST requests.
	/// </summary>
	internal class PkiWebClient : WebClient
	{
		private WebRequestOptions options;

		public PkiWebClient(WebRequestOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}
			this.options = options;
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			// The base class picks the request type from the URI scheme, and https also yields an
			// HttpWebRequest.
			WebRequest wr = base.GetWebRequest(address);
			// Special treatment for HttpWebRequests 
			if (wr is HttpWebRequest)
			{
				var httpWebRequest = (HttpWebRequest)wr;
				if (this.options.ClientCertificate != null)
				{
					httpWebRequest.ClientCertificates.Add(this.options.ClientCertificate);
				}
				if (this.options.Credentials != null)
				{
					httpWebRequest.Credentials = this.options.Credentials;
				}

				// if there is a content type specified, set on the headers
				if (!string.IsNullOrEmpty(this.options.ContentType))
				{
					httpWebRequest.ContentType = this.options.ContentType;
				}
				if (!string.IsNullOrEmpty(this.options.Accept))
				{
					httpWebRequest.Accept = this.options.Accept;
				}
				if (!string.IsNullOrEmpty(this.options.AuthorizationScheme) && !string.IsNullOrEmpty(this.options.AuthorizationParameter))
				{
					// The header is sent only when both parts are present. For example, a scheme
					// of "Bearer" with a parameter of "abc" sends "Bearer abc".
					httpWebRequest.Headers.Add("Authorization", string.Format("{0} {1}", this.options.AuthorizationScheme, this.options.AuthorizationParameter));
				}
				if (this.options.CustomHeaders != null)
				{
					foreach (var header in this.options.CustomHeaders)
					{
						httpWebRequest.Headers.Add(header.Key, header.Value);
					}
				}
				// Any value other than Post leaves the method that the base WebClient chose.
				if (this.options.Method == HttpMethods.Post)
				{
					httpWebRequest.Method = "POST";
				}

				// The method and headers are set above because they must be final before
				// GetRequestStream. ContentLength must also be set before the stream is opened.
				// The body is written here, before the base class sends the request.
				if (this.options.Body != null)
				{
					httpWebRequest.ContentLength = this.options.Body.Length;
					using (Stream stream = httpWebRequest.GetRequestStream())
					{
						stream.Write(this.options.Body, 0, this.options.Body.Length);
					}
				}
			}
			else // Ensure no unsupported options are used for non-HTTP wr's
			{
				// Non-HTTP requests can only read, so every request-shaping option is rejected
				// instead of silently ignored.
				if (this.options.Method != HttpMethods.Get)
				{
					throw new NotSupportedException(string.Format("HTTP method '{0}' is only supported for HTTP URIs", this.options.Method));
				}
				if (this.options.ClientCertificate != null)
				{
					throw new NotSupportedException("Client certificates are only supported for HTTP URIs");
				}
				if (this.options.Credentials != null)
				{
					throw new NotSupportedException("Credentials are only supported for HTTP URIs");
				}
				if (!string.IsNullOrEmpty(this.options.ContentType))
				{
					throw new NotSupportedException("Content types are only supported for HTTP URIs");
				}
				if (!string.IsNullOrEmpty(this.options.Accept))
				{
					throw new NotSupportedException("Accept is only supported for HTTP URIs");
				}
				// This mirrors the HTTP condition, so a scheme without a parameter is ignored
				// rather than rejected.
				if (!string.IsNullOrEmpty(this.options.AuthorizationScheme) && !string.IsNullOrEmpty(this.options.AuthorizationParameter))
				{
					throw new NotSupportedException("Authorization is only supported for HTTP URIs");
				}
				if (this.options.Body != null)
				{
					throw new NotSupportedException("Body is only supported for HTTP URIs");
				}
			}
			return wr;
		}
	}
}
