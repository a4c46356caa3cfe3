namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Configuration options for centralized signature link feature
	/// </summary>
	public class CentralizedLinkConfig
	{
		/// <summary>
		/// Gets or sets whether the centralized link feature is enabled.
		/// When enabled, it:
		/// - Generates a shareable link for external users
		/// - Hides organization details from the link creation modal
		/// - Automatically adds organization from the link context
		/// Default: true (enabled by default)
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Gets or sets whether the user is required to choose between a
		/// Certificate/PFX signature and a digital signature when signing
		/// through a centralized share link.
		///
		/// Used only for share links shared outside the organization
		/// (isPublicSendout=true), where documents can contain sensitive
		/// information. When false, the Certificate/PFX (Signer) option is
		/// offered the same way as digitally.
		///
		/// Defaults to false to preserve the existing behavior.
		/// </summary>
		public bool RequireDigitalSignature { get; set; }

		/// <summary>
		/// Gets or sets whether the signer may click DECLINE on a share
		/// link without providing a reason (the decline reason becomes
		/// optional). The modal collects the reason unless it is disabled
		/// site-wide; this flag controls whether it may be blank.
		/// Intended for anonymous share-link sessions, which would
		/// otherwise be forced to justify a decline with no UI to do so.
		///
		/// Defaults to false to preserve the existing behavior.
		/// </summary>
		public bool AllowRefusal { get; set; }
	}
}
