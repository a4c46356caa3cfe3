namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Configuration for the "Homologation" watermark drawn on every document generated
	/// in a test/pre-production environment, clearly marking the legal value as null.
	/// </summary>
	public class HomologationWatermarkConfig
	{
		/// <summary>
		/// Gets or sets whether the homologation watermark is enabled.
		/// Leave disabled in production.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets the main text of the watermark.
		/// Default: HOMOLOGAÇÃO
		/// </summary>
		public string Title { get; set; } = "HOMOLOGAÇÃO";

		/// <summary>
		/// Gets or sets the secondary text of the watermark.
		/// Default: Documento sem validade jurídica
		/// </summary>
		public string Subtitle { get; set; } = "Documento sem validade jurídica";
	}
}
