using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration
{

	/// <summary>
	/// HSM configs
	/// </summary>
	public class HsmConfig
	{
		/// <summary>
		/// Gets or sets if the service is enabled
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets if the service can emit ad hoc cloud certificates
		/// </summary>
		public bool EnableLocalCA { get; set; }

		/// <summary>
		/// Gets or sets the name of CA
		/// </summary>
		public string? Name { get; set; }

		/// <summary>
		/// Gets or sets the image url
		/// </summary>
		public string? ImageUrl { get; set; }

		/// <summary>
		/// Gets or sets the HSM service type
		/// </summary>
		public HsmServiceTypes Type { get; set; }

		/// <summary>
		/// Gets or sets the setting to configure the requests for DinamoPocket authentication
		/// </summary>
		public DinamoPocketConfig? DinamoPocket { get; set; }
	}

	/// <summary>
	/// Configs of DinamoPocket
	/// </summary>
	public class DinamoPocketConfig
	{
		/// <summary>
		/// Gets or sets the endpoint of this service
		/// </summary>
		public string? Address { get; set; }

		/// <summary>
		/// Gets or sets the master user name of the service
		/// </summary>
		public string? MasterUser { get; set; }

		/// <summary>
		/// Gets or sets the master password
		/// </summary>
		public string? MasterPassword { get; set; }
	}

}
