using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration {

	/// <summary>
	/// Configs to execute two-factor authentication with third-party modules when users sign documents or access documents through document code or qr code link
	/// </summary>
	public class DocumentAccessValidationConfig {

        /// <summary>
        /// Gets or sets if the functionality is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the second authentication type by default
        /// </summary>
        public DocumentAccessValidationType DefaultValidationType { get; set; } = DocumentAccessValidationType.SendEmailVerificationCode;

        /// <summary>
        /// Gets or sets whether the user always hat to pass through the defined second authentication when try to access document through link or qr code
        /// </summary>
        public bool RequireForEveryDocumentAccess { get; set; }

	}

}
