namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Limits for sending and checking authentication codes. With the defaults, a code lasts 10
	/// minutes, and a new one is generated once the remaining time reaches the 5-minute threshold.
	/// </summary>
	public class ElectronicSignatureAuthenticationCodeConfig
	{
		/// <summary>
		/// Gets or sets the code validity period in minutes
		/// </summary>
		public int CodeValidityMinutes { get; set; } = 10;

		/// <summary>
		/// Gets or sets the maximum number of SMS messages that can be sent
		/// </summary>
		public int MaxSms { get; set; } = 5;

		/// <summary>
		/// Gets or sets the maximum number of emails that can be sent
		/// </summary>
		public int MaxEmails { get; set; } = 10;

		/// <summary>
		/// Gets or sets the maximum number of whatsapps that can be sent
		/// </summary>
		public int MaxWhatsapps { get; set; } = 10;

		/// <summary>
		/// Gets or sets the maximum number of attempts to validate the code
		/// </summary>
		public int MaxAttempts { get; set; } = 4;

		/// <summary>
		/// Gets or sets the minutes remaining until code expiration from which a new code should be generated
		/// </summary>
		public int NewCodeExpirationTreshold { get; set; } = 5;
	}
}
