namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Configuration for the signature session ("sessão de assinatura em nuvem")
	/// flow used by users with a personal certificate stored in the cloud (through
	/// the CSC integration).
	///
	/// When a session is started, the user's subsequent signature requests are
	/// applied using a single CSC authentication (password + 2FA) and no further
	/// confirmation from the user.
	/// </summary>
	public class CloudSignatureSessionConfig
	{
		/// <summary>
		/// Gets or sets a value indicating whether the option to start a
		/// signature session is offered to users with a cloud certificate.
		/// Feature flag, set manually by the operator.
		/// Default: false.
		/// </summary>
		public bool Enabled { get; set; } = false;

		/// <summary>
		/// Gets or sets a value indicating whether personal session options are
		/// allowed by default for user certificates stored in the cloud.
		///
		/// This only means the organization allows the HSM-CA path for cloud
		/// certificates. The signature session path itself must still be enabled
		/// through <see cref="Enabled"/> and the user provider preference.
		///
		/// Default: true, so document-owner organizations can use cloud certificate
		/// signature sessions without additional configuration.
		/// </summary>
		public bool OrganizationAllowsSessionsByDefault { get; set; } = true;

		/// <summary>
		/// Gets or sets the current default session expiration time in minutes.
		///
		/// This value is used by long-term cloud certificate authentication paths
		/// and user preference initialization:
		/// - Flow 4.4: post-signature cloud session confirmation.
		/// - Flow 4.5: crypto-cert authentication consent.
		/// - Flow 4.6: user provider signature preferences.
		///
		/// Strategic session paths (Flow 4.1-4.3) must not use this value as their
		/// initial expiration. They must use <see cref="Providers.Csc.CscSignatureSessionService.MinSessionMinutes"/>
		/// until fresh CSC evidence upgrades the operation confidence, because the
		/// acting actor and document authorization scope must be revalidated before
		/// the session is strengthened.
		///
		/// Important:
		/// This setting will be deprecated and replaced by certificate-aware lifetime
		/// derivation. For example, if the cloud certificate is valid until 03/08/2028,
		/// the maximum session lifetime should not exceed that certificate validity.
		///
		/// Until that time, this value is used as a temporary operational default.
		/// It is clamped defensively to one week, even if the user or an older configuration
		/// provides a larger value.
		///
		/// Default: 720 minutes, which corresponds to a 12-hour (half-day) session.
		/// </summary>
		[Obsolete("Use a certificate-aware and context-aware lifetime derivation instead. This configuration will be removed.")]
		public int DefaultSessionExpirationMinutes { get; set; } = 720;

		/// <summary>
		/// Returns the session expiration used by long-term cloud certificate paths.
		///
		/// It is clamped to one week.
		/// </summary>
		public int EffectiveDefaultSessionExpirationMinutes =>
			Math.Clamp(DefaultSessionExpirationMinutes, 1, 10080);

		/// <summary>
		/// Gets or sets a value indicating whether the session checkbox is
		/// checked by default in the signature modal and in the on-site document
		/// signature flow, avoiding one extra step for the user.
		/// Default: true.
		/// </summary>
		public bool CheckboxCheckedByDefault { get; set; } = true;
	}
}
