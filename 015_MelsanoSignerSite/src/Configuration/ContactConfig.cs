namespace Melsano.Signer.Site.Configuration {

	/// <summary>
	/// Configuration for the contact form
	/// </summary>
	public class ContactConfig {

		/// <summary>
		/// Gets or sets whether the contact form is disabled
		/// </summary>
		public bool Disabled { get; set; }

	}

}
