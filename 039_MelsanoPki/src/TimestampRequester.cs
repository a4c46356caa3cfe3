using System;
using System.Net;
using Melsano.Pki.Asn1;
using Melsano.Pki.Cades;

namespace Melsano.Pki {
	/// <summary>
	/// Requests RFC 3161 timestamps from a timestamp authority over HTTP (POST of an
	/// application/timestamp-query), with no authentication, HTTP basic credentials or a bearer
	/// token.
	/// </summary>
	public class TimestampRequester : ITimestampRequester {

		private readonly Uri uri;
		private readonly ICredentials credentials;
		private readonly string bearerToken;
		private readonly PKCertificateWithKey clientCertificate;

		/// <summary>The authority's address.</summary>
		public Uri Uri => uri;

		public TimestampRequester(Uri uri) {
			this.uri = uri ?? throw new ArgumentNullException(nameof(uri));
		}

		public TimestampRequester(Uri uri, ICredentials credentials) : this(uri) {
			this.credentials = credentials;
		}

		public TimestampRequester(Uri uri, string bearerToken) : this(uri) {
			this.bearerToken = bearerToken;
		}

		/// <summary>
		/// Authenticates to the authority with a client certificate (TLS mutual authentication).
		/// </summary>
		public TimestampRequester(Uri uri, PKCertificateWithKey clientCertificate) : this(uri) {
			this.clientCertificate = clientCertificate;
		}

		public TimestampRequester(string url) : this(new Uri(url)) {
		}

		public TimestampRequester(string url, PKCertificateWithKey clientCertificate) : this(new Uri(url), clientCertificate) {
		}

		public TimestampRequester(string url, string username, string password) : this(new Uri(url), new NetworkCredential(username, password)) {
		}

		public TimestampRequester(string url, string bearerToken) : this(new Uri(url), bearerToken) {
		}

		/// <summary>
		/// Sends the digest to the authority and decodes its answer; a refusal throws
		/// <see cref="TimestampRequestException"/>.
		/// </summary>
		public CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest) {
			var options = new WebRequestOptions {
				Method = HttpMethods.Post,
				Body = Rfc3161Encoding.EncodeRequest(digest),
				ContentType = "application/timestamp-query",
				Accept = "application/timestamp-reply",
				Credentials = credentials,
				ClientCertificate = clientCertificate?.CapiCertificate,
			};
			if (bearerToken != null) {
				options.AuthorizationScheme = "Bearer";
				options.AuthorizationParameter = bearerToken;
			}
			var response = InternalUtil.DownloadData(uri, PkiConfig.TimestampRequestTimeout, "The timestamp could not be obtained from " + uri, options);
			return Rfc3161Encoding.DecodeResponse(response);
		}
	}
}
