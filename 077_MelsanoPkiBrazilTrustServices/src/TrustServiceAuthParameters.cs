namespace Melsano.Pki.BrazilTrustServices {

	/// <summary>
	/// Result of starting a login for one service. The user is sent to AuthUrl.
	/// </summary>
	public class TrustServiceAuthParameters {

		/// <summary>
		/// The service this authentication is for.
		/// </summary>
		public TrustServiceInfo ServiceInfo { get; }

		/// <summary>
		/// The URL to which the user should be redirected to authenticate.
		/// </summary>
		public string AuthUrl { get; }

		internal TrustServiceAuthParameters(TrustServiceInfo serviceInfo, string authUrl) {
			ServiceInfo = serviceInfo;
			AuthUrl = authUrl;
		}

	}

}
