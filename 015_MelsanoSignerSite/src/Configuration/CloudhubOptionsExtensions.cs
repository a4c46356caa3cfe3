using Melsano.Cloudhub.ClientCore;

namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Utilities for <see cref="CloudhubOptions"/>.
	/// </summary>
	public static class CloudhubOptionsExtensions
	{
		/// <summary>
		/// True when the Cloudhub is fully and validly configured: it is not explicitly disabled
		/// (the client defaults to enabled) and both the endpoint and the API key are present.
		/// </summary>
		public static bool IsCloudhubEnabled(
			this CloudhubOptions options) =>
				options.Disabled != true
				&& !string.IsNullOrEmpty(options.Endpoint)
				&& !string.IsNullOrEmpty(options.ApiKey);
	}
}
