namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Config for OneDrive using MS Graph
	/// </summary>
	public class GraphConfig
	{
		/// <summary>
		/// Gets or sets the client id from Azure's App Registration
		/// </summary>			
		public string? ClientId { get; set; }

		/// <summary>
		/// Gets or sets the client secret from Azure's App Registration
		/// </summary>			
		public string? ClientSecret { get; set; }

		/// <summary>
		/// Gets or sets the name of the Azure's application
		/// </summary>	
		public string? DomainName { get; set; }

		/// <summary>
		/// Gets or sets the drive id of OneDrive of the Azure's application
		/// </summary>
		public string? DriveId { get; set; }

		/// <summary>
		/// Gets or sets the Graph API base URL (unset: Microsoft Graph's, https://graph.microsoft.com/v1.0)
		/// </summary>
		public string? Endpoint { get; set; }

	}

	/// <summary>
	/// Utilities for <see cref="GraphConfig"/>
	/// </summary>
	public static class GraphConfigExtensions
	{
		/// <summary>
		/// True when all the settings needed to use MS Graph are present
		/// </summary>
		public static bool IsEnabled(this GraphConfig config) =>
			!string.IsNullOrEmpty(config.ClientId)
			&& !string.IsNullOrEmpty(config.ClientSecret)
			&& !string.IsNullOrEmpty(config.DomainName)
			&& !string.IsNullOrEmpty(config.DriveId);
	}
}
