namespace Melsano.Pki.BrazilTrustServices {

	/// <summary>
	/// The settings that take effect for one service, made from configuration with the built-in
	/// defaults filling any gaps.
	/// </summary>
	public class TrustServiceInfo {

		/// <summary>
		/// The trust service hub supported by the SDK.
		/// </summary>
		public TrustServiceName Service { get; }

		/// <summary>
		/// The provider of the certificates issued in the trust service hub.
		/// </summary>
		public string Provider { get; }

		/// <summary>
		/// The endpoint of the trust service hub service.
		/// </summary>
		public string Endpoint { get; }

		/// <summary>
		/// The endpoint of the trust service API service.
		/// </summary>
		public string ApiEndpoint { get; }

		/// <summary>
		/// The URL of the PSC badge.
		/// </summary>
		public string BadgeUrl { get; }

		/// <summary>
		/// The trust service protocol variant used by this service.
		/// </summary>
		internal string ProtocolVariant { get; }

		/// <summary>
		/// The Client ID of your application in the trust service hub.
		/// </summary>
		internal string ClientId { get; }

		/// <summary>
		/// The Client Secret of your application in the trust service hub.
		/// </summary>
		internal string ClientSecret { get; }

		internal TrustServiceInfo(TrustServiceName service, string provider, string endpoint, string badgeUrl, string protocolVariant = null, string apiEndpoint = null) {
			Service = service;
			Endpoint = endpoint;
			Provider = provider;
			BadgeUrl = badgeUrl;
			ProtocolVariant = protocolVariant;
			ApiEndpoint = apiEndpoint;
		}

		/// <summary>
		/// Each configured field wins when it is non-null, and otherwise the standard value is
		/// used. ClientId and ClientSecret never fall back, so they are null unless configured.
		/// </summary>
		internal TrustServiceInfo(TrustServiceConfig serviceConfig, TrustServiceInfo standardInfo = null) {
			Service = serviceConfig.Service;
			Provider = serviceConfig.Provider ?? standardInfo?.Provider;
			Endpoint = serviceConfig.Endpoint ?? standardInfo?.Endpoint;
			ApiEndpoint = serviceConfig.ApiEndpoint ?? standardInfo?.ApiEndpoint;
			BadgeUrl = serviceConfig.BadgeUrl ?? standardInfo?.BadgeUrl;
			ProtocolVariant = serviceConfig.ProtocolVariant ?? standardInfo?.ProtocolVariant;
			ClientId = serviceConfig.ClientId;
			ClientSecret = serviceConfig.ClientSecret;
		}

	}
}
