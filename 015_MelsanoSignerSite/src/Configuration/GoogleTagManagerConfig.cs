namespace Melsano.Signer.Site.Configuration {

	/// <summary>
	/// Configs to use google tag manager
	/// </summary>
	public class GoogleTagManagerConfig {

		/// <summary>
		/// Gets or sets the id of the service
		/// </summary>
		public string? Id { get; set; }

		/// <summary>
		/// Gets or sets private argument to load the service per specific version
		/// </summary>
		public string? Auth { get; set; }

		/// <summary>
		/// Gets or sets private argument to load the service per specific version
		/// </summary>
		public string? Preview { get; set; }

		/// <summary>
		/// Gets or sets the path to load the script file
		/// </summary>
		public string? ResourcePath { get; set; }

		/// <summary>
		/// Gets or sets the random base64 string used by Content-Security-Policy to authorize inline GTM scripts
		/// </summary>
		public string? CspNonce { get; set; }

	}

}
