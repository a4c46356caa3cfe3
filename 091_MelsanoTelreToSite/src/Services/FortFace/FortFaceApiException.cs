/*
 * Carries the request and the HTTP failure details of a FortFace call as an exception.
 */
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http.Json;
using Melsano.TelreTo.Site.Classes.FortFace;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.TelreTo.Site.Services.FortFace {
	public class FortFaceApiException : Exception {
		public HttpMethod? RequestMethod { get; private set; }
		public Uri? RequestUri { get; private set; }
		/// <summary>
		/// ProcessSdkLivenessAsync filters on this value, treating Forbidden as a failed attempt
		/// rather than an error.
		/// </summary>
		public HttpStatusCode ResponseStatusCode { get; private set; }
		public string? ResponseBody { get; private set; }
	}
}
