using Melsano.Signer.Api;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Configuration {
	/// <summary>
	/// Global CSC configuration section. Holds the per-provider endpoints and
	/// credentials in a dictionary keyed by <see cref="ExternalSignatureProviders"/>.
	/// </summary>
	public class CscConfig {
		/// <summary>
		/// Gets or sets a value indicating whether the CSC feature is enabled.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether CscSigner should trust server
		/// certificates even when CscSigner cannot build a complete trust chain.
		/// Intended only for controlled/mock CSC servers during development.
		/// </summary>
		public bool DangerousAcceptAnyServerCertificates { get; set; }

		/// <summary>
		/// Gets a value indicating whether the gateway must pin the server
		/// certificate for at least one configured CSC service. When true, the
		/// process must not start without the native SSL gateway.
		/// </summary>
		public bool UsePinnedServerCertificates =>
			Services is not null &&
			Services.Values.Any(s => !string.IsNullOrEmpty(s.ServerCertificateThumbprint));

		/// <summary>
		/// Gets or sets the per-provider configurations, keyed by the
		/// <see cref="ExternalSignatureProviders"/> enum value.
		/// </summary>
		public Dictionary<string, CscServiceConfig> Services { get; set; } = null!;
	}

	/// <summary>
	/// Per-provider CSC endpoint and credentials.
	/// </summary>
	public class CscServiceConfig {
		/// <summary>
		/// Friendly name shown in the provider selection and flow screens.
		/// </summary>
		public string? FriendlyName { get; set; }

		/// <summary>
		/// Gets or sets the base URL of the CSC service.
		/// </summary>
		public Uri Endpoint { get; set; } = null!;

		/// <summary>
		/// Gets or sets the OAuth 2.0 client id used by CscSigner idempotent calls, such as <c>info</c>.
		/// The default configuration uses the generic <c>client_id</c> alias so the application
		/// can run against Cloudhub or another CSC server without provider-specific terminology.
		/// CscSigner mock accepts this same alias and also keeps the legacy <c>client_external_id</c>
		/// alias for manual interoperability checks.
		/// </summary>
		[Required(AllowEmptyStrings = false)]
		public string ClientId { get; set; } = null!;

		/// <summary>
		/// Gets or sets the OAuth 2.0 client secret used for idempotent CSC calls.
		/// For PoC/demo environments it can be configured in User Secrets.
		/// Do not put client_secret in QR BasicDataResult; mobile signing must use the app-scoped token.
		/// CscSigner currently rejects Basic/authentication and requires this client_secret in the request body.
		/// </summary>
		public string? ClientSecret { get; set; }

		/// <summary>
		/// Gets or sets an optional logo/badge URL shown next to the provider link
		/// in the signer's document view, per document visibility setting and when
		/// the document was signed in the cloud.
		/// </summary>
		public Uri? BadgeUrl { get; set; }

		/// <summary>
		/// Gets or sets an optional SHA-256 thumbprint used by the SSL gateway
		/// to pin and validate the backend server certificate for this service.
		/// </summary>
		public string? ServerCertificateThumbprint { get; set; }
	}
}
