using System;
using System.Net.Http;

namespace Melsano.PgccService
{
	/// <summary>
	/// A base options class all PgccService providers implementations are expected
	/// to extend.
	/// </summary>
	public abstract class PgccServiceProviderOptions
	{
		/// <summary>
		/// Overrides the default service endpoint with a custom one, in case you want to
		/// perform automated tests using a mock server, run against a nonstandard sandboxed
		/// implementation or anything else.
		/// </summary>
		public string Endpoint { get; set; }

		/// <summary>
		/// Determines whether to use the production endpoint or the homologation one.
		/// Ignored if the endpoint is specifically overridden via <see cref="Endpoint"/>
		/// </summary>
		public bool UseHomologation { get; set; }

		/// <summary>
		/// User agent header currently being added to each request.
		/// </summary>
		public string UserAgent { get; set; } = "Melsano.PgccService";

		/// <summary>
		/// The endpoint that will be used in production.
		/// This is declared internal because the base class assumes all providers
		/// implementations will have these two options. If you are not the case, just
		/// don't extend this class and bring your own implementation.
		/// </summary>
		internal abstract string ProductionEndpoint { get; }

		/// <summary>
		/// The endpoint that will be used in the sandboxed environment.
		/// See remarks on <see cref="ProductionEndpoint"/>
		/// </summary>
		internal abstract string HomologationEndpoint { get; }

		internal string EffectiveEndpoint
		{
			get
			{
				// Precedence is a non-empty Endpoint, then production, then homologation when
				// UseHomologation is set.
				if (!string.IsNullOrEmpty(this.Endpoint)) return this.Endpoint;
				if (!this.UseHomologation) return this.ProductionEndpoint;
				return this.HomologationEndpoint;
			}
		}

		internal void ValidateEndpoint()
		{
			// Only a custom Endpoint is checked; the built-in endpoints are used as given.
			if (!string.IsNullOrEmpty(this.Endpoint))
			{
				if (
					!(Uri.TryCreate(this.Endpoint, UriKind.Absolute, out Uri? uri))
					|| (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
				)
				{
					throw new FormatException($"The {nameof(Endpoint)} field must be an absolute http(s) URL");
				}
			}
		}

		internal HttpRequestMessage CreateRequest(HttpMethod method, string route)
		{
			string baseEndpoint = this.EffectiveEndpoint.EndsWith('/')
				? this.EffectiveEndpoint
				: this.EffectiveEndpoint + '/';
			// A route starting with '/' still resolves against the host root.
			var uri = new Uri(new Uri(baseEndpoint), route);
			var request = new HttpRequestMessage(method, uri);
			if (!string.IsNullOrEmpty(this.UserAgent))
			{
				// Added without validation, so a free-form UserAgent does not throw during header
				// parsing. An empty UserAgent omits the header.
				request.Headers.TryAddWithoutValidation("User-Agent", this.UserAgent);
			}
			return request;
		}
	}
}
