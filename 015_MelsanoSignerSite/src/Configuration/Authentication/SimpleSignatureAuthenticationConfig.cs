/*
 * Option flags bound from configuration, one per authentication method offered for simple
 * signatures. The last two flags add a liveness requirement to the methods named in them. Every
 * flag stays false unless configured.
 */
namespace Melsano.Signer.Site.Configuration.Authentication
{
	/// <summary>
	/// Authentication methods enabled for simple electronic signatures (SignatureTypes:Simple:Authentication).
	/// </summary>
	public class SimpleSignatureAuthenticationConfig
	{
		public bool EnableDatavalidAuthentication { get; set; }
		public bool EnableOtpAuthentication { get; set; }
		public bool EnablePixAuthentication { get; set; }
		public bool EnableSelfieAuthentication { get; set; }
		public bool EnableSmsAuthentication { get; set; }
		public bool EnableWhatsappAuthentication { get; set; }
		public bool EnableLivenessAuthentication { get; set; }
		public bool EnableIdScanAuthentication { get; set; }
		public bool RequireLivenessOnSelfieAuthentication { get; set; }
		public bool RequireLivenessOnDatavalidAuthentication { get; set; }
	}
}
