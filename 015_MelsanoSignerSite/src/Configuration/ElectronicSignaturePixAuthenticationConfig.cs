namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Represents configs for electronic signature pix authentication
	/// </summary>
	public class ElectronicSignaturePixAuthenticationConfig
	{
		/// <summary>
		/// Gets or sets the limit on the number of attempts to authenticate with invalid payments
		/// When the limit is reached, the signature is invalidated
		/// </summary>
		public int MaxOfInvalidPayments { get; set; } = 4;

		/// <summary>
		/// Gets or sets the expiration time in minutes of the pix payment
		/// </summary>
		public int PixExpirationMinutes { get; set; } = 1440;

		/// <summary>
		/// Gets or sets the amount in reais of the pix charge
		/// </summary>
		public double MaxChargeAmount { get; set; } = 0.5;

		/// <summary>
		/// Gets or sets the acceptable deviation of the transaction date per number of minutes
		/// </summary>
		public int PixDateFilterTresholdInMinutes { get; set; } = 240;
	}
}
