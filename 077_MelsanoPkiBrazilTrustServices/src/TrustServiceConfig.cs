using Newtonsoft.Json;
using System;

namespace Melsano.Pki.BrazilTrustServices {
	public class TrustServiceConfig {

		/// <summary>
		/// The service this configuration referes to.
		/// </summary>
		[JsonIgnore]
		public TrustServiceName Service { get; set; }

		/// <summary>
		/// String form of Service, used by JSON. An empty or null value clears Service.
		/// </summary>
		[Obsolete("Use the Service property instead")]
		[JsonProperty("Service")]
		public string ServiceName {
			get => Service?.Name;
			set => Service = string.IsNullOrEmpty(value) ? null : new TrustServiceName(value);
		}

		/// <summary>
		/// The Client ID of your application in the service hub
		/// </summary>
		public string ClientId { get; set; }

		/// <summary>
		/// The Client Secret of your application in the service hub
		/// </summary>
		public string ClientSecret { get; set; }

		/// <summary>
		/// The endpoint of the trust service hub
		/// </summary>
		public string Endpoint { get; set; }

		/// <summary>
		/// The API endpoint of the trust service
		/// </summary>
		public string ApiEndpoint { get; set; }

		/// <summary>
		/// The provider
		/// </summary>
		public string Provider { get; set; }

		/// <summary>
		/// Button badge
		/// </summary>
		public string BadgeUrl { get; set; }

		/// <summary>
		/// The protocol variant used by this service
		/// </summary>
		public string ProtocolVariant { get; set; }

	}
}
