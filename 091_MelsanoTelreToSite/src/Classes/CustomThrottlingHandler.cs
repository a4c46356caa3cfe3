using System;
using System.Linq;
using System.Web;
using WebApiThrottle;
using System.Net.Http;
using System.Security.Cryptography;
using System.Numerics;
using Newtonsoft.Json.Linq;

namespace Melsano.TelreTo.Site.Classes {
	/// <summary>
	/// Throttling handler that identifies clients by their authorization header
	/// </summary>
	public class CustomThrottlingHandler : ThrottlingHandler {

		/// <summary>
		/// Set a client's identity for throttling purpose.
		/// </summary>
		/// <param name="request">Http request message</param>
		/// <returns></returns>
		protected override RequestIdentity SetIdentity(HttpRequestMessage request) {

			// Uses the full authentication header as client key, since we can have different
			// API keys for various customers using the same client IP
			string clientHeader = request.Headers.Contains("Authorization") ? 
				request.Headers.GetValues("Authorization").First() :
				"anon";

			// Uses the library's client IP resolution.
			string clientIp = GetClientIp(request).ToString();

			// Lowercased so endpoint limits ignore path casing.
			string url = request.RequestUri.AbsolutePath.ToLowerInvariant();

			var entry = new RequestIdentity {
				ClientKey = clientHeader,
					ClientIp = clientIp,
					Endpoint = url
			};

			return entry;
		}
	}
}
