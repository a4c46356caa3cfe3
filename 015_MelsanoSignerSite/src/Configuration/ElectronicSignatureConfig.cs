using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Config to execute electronic signatures with signature attempts or alerts
	/// </summary>
	public class ElectronicSignatureConfig
	{
		/// <summary>
		/// Gets or sets if the service is available to use
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets if two-factor authentication via sms is enabled
		/// </summary>
		public bool EnableSmsAuthentication { get; set; }

		/// <summary>
		/// Gets or sets if two-factor authentication via whatsapp is enabled
		/// </summary>
		public bool EnableWhatsappAuthentication { get; set; }

		/// <summary>
		/// Gets or sets if two-factor authentication via email code is enabled
		/// </summary>
		public bool EnableOtpAuthentication { get; set; }

		/// <summary>
		/// Gets or sets if two-factor authentication via selfie recognition is enabled
		/// </summary>
		public bool EnableSelfieAuthentication { get; set; }

		/// <summary>
		/// Gets or sets if two-factor authentication via Datavalid validation service is enabled
		/// </summary>
		public bool EnableDatavalidAuthentication { get; set; }

		/// <summary>
		/// Gets or sets if two-factor authentication via Pix payment is enabled.
		/// Requires RequireLivenessOnSelfieAuthentication to be true.
		/// </summary>
		public bool EnablePixAuthentication { get; set; }

		/// <summary>
		/// Gets or sets if liveness detection is enabled for electronic signatures
		/// </summary>
		public bool EnableLivenessAuthentication { get; set; }

		/// <summary>
		/// Gets or sets if two-factor authentication via ID document photo recognition (IdScan) is enabled
		/// </summary>
		public bool EnableIdScanAuthentication { get; set; }

		/// <summary>
		/// Gets the pix-specific configuration.
		/// Only applies when EnablePixAuthentication is true.
		/// </summary>
		public ElectronicSignaturePixAuthenticationConfig PixAuthentication { get; set; } = new ElectronicSignaturePixAuthenticationConfig();

		#region Selfie Recognition

		/// <summary>
		/// Gets or sets whether the liveness authentication is required on the electronic signature
		/// </summary>
		public bool RequireLivenessOnSelfieAuthentication { get; set; }

		/// <summary>
		/// Gets or sets whether the liveness authentication via quemmeviu is required on the electronic signature
		/// </summary>
		public bool RequireLivenessOnDatavalidAuthentication { get; set; }

		/// <summary>
		/// Gets or sets the maximum number of concurrent liveness sessions allowed per electronic signature
		/// </summary>
		public int MaxLivenessSessionsPerSignature { get; set; } = 5;

		/// <summary>
		/// Gets or sets the maximum number of concurrent IdScan sessions allowed per electronic signature
		/// </summary>
		public int MaxIdScanSessionsPerSignature { get; set; } = 5;

		#endregion

		/// <summary>
		/// Gets or sets whether the custom authentication is allowed
		/// </summary>
		public bool AllowCustomAuthentication { get; set; } = true;

		/// <summary>
		/// Gets or sets whether the custom authentication is enabled by default on each account
		/// </summary>
		public bool DefaultCustomAuthentication { get; set; } = true;

		/// <summary>
		/// Gets or sets whether the document can be signed when user is not authenticated or has no authentication methods enabled
		/// </summary>
		public bool IsAllowedByDefault { get; set; }

		/// <summary>
		/// Gets or sets whether the user will be required to make the signature of the term of use
		/// </summary>
		public bool EnableElectronicSignatureOfTermsOfUse { get; set; } = true;

		/// <summary>
		/// Gets or sets whether the geolocation is required by default.
		/// When IsRequired is true, this will be forced to false and geolocation won't be mandatory.
		/// </summary>
		public bool IsGeolocationRequired { get; set; }

		/// <summary>
		/// Gets or sets whether the geolocation detection is allowed by default.
		/// When IsRequired is true, this flag is ignored and geolocation won't be enabled.
		/// </summary>
		public bool CollectGeolocation { get; set; } = true;

		/// <summary>
		/// Gets or sets an additional information url that explains damages or
		/// reasons of why the electronic signature could be invalidated, such as:
		///
		/// "Porque a assinatura foi feita por meio de um smartphone onde estava
		/// instalado um aplicativo que olha o que é digitado ou por onde o mouse passa
		/// no sistema operacional do usuário. Mesmo que o aplicativo seja removido,
		/// ele poderia ter repassado o que foi digitado para um terceiro."
		/// </summary>
		public string? AdditionalInfoUrl { get; set; }

		/// <summary>
		/// Gets or sets the mode to apply the electronic signatures on marked documents
		/// </summary>
		public ElectronicSignatureModes Mode { get; set; }

		/// <summary>
		/// Gets or sets whether it is required that the user signs the document electronically
		/// </summary>
		public bool IsRequired { get; set; }

		/// <summary>
		/// Gets or sets whether the pdf signature created by .Net is used as a self-signed certificate with the signature image on page 1.
		/// If false, leave the default library to signature without certificate with the signature image on all pages.
		/// </summary>
		public bool UseSignatureCertificateAsSelfSignedCertificate { get; set; }

		/// <summary>
		/// Gets or sets whether the remote signature evidences are hidden in the public document validation page. Useful for multi-tenant deployments
		/// where anonymous visitors should not see some evidences, such as the selfies, on the public page. Defaults to false.
		/// </summary>
		public bool HideEvidencesInPublicValidation { get; set; }
	}
}
