namespace Melsano.Signer.Site.Configuration
{

	/// <summary>
	/// Digital signature configs
	/// </summary>
	public class DigitalSignatureConfig
    {
		/// <summary>
		/// Gets or sets whether the service generates evidence as a PDF with digital signature of selfie and personal data
		/// </summary>
		public bool CollectEvidences { get; set; }

		/// <summary>
		/// Gets or sets whether the service must detect user geolocation before computing digital signature
		/// </summary>
		public bool IsGeolocationRequired { get; set; }
    }
}
