namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Rules for electronic signatures. Each Enable…Authentication flag turns on one method
    /// independently, so several methods can be on at once. EnableOtpAuthentication covers the code
    /// sent by e-mail; SMS and WhatsApp codes have their own flags. The two RequireLiveness flags
    /// add liveness on top of selfie and Datavalid authentication. IsGeolocationRequired demands
    /// location data, while CollectGeolocation only gathers it. AllowCustomAuthentication lets
    /// methods be chosen, and DefaultCustomAuthentication sets the starting state of that choice.
    /// Every boolean is false when missing, which leaves each method off. AdditionalInfoUrl may be
    /// null.
    /// </summary>
    public class ElectronicSignatureConfigModel
    {
        /// <summary>
        /// Defines if personal eletronic signatures are enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Defines whether SMS authentication is enabled for accounts with access to eletronic signatures.
        /// </summary>
        public bool EnableSmsAuthentication { get; set; }

        /// <summary>
        /// Defines whether whatsapp authentication is enabled for accounts with access to eletronic signatures.
        /// </summary>
        public bool EnableWhatsappAuthentication { get; set; }

        /// <summary>
        /// Defines whether the authentication code by Email is enabled for accounts with access to eletronic signatures.
        /// </summary>
        public bool EnableOtpAuthentication { get; set; }

        /// <summary>
        /// Defines whether selfie authentication is enabled for accounts with access to eletronic signatures.
        /// </summary>
        public bool EnableSelfieAuthentication { get; set; }

        /// <summary>
        /// Defines whether Datavalid authentication is enabled for accounts with access to electronic signatures.
        /// </summary>
        public bool EnableDatavalidAuthentication { get; set; }

        /// <summary>
        /// Defines whether Pix Payment authentication is enabled for accounts with access to electronic signatures.
        /// </summary>
        public bool EnablePixAuthentication { get; set; }

        /// <summary>
        /// Defines whether liveness authentication is enabled for accounts with access to electronic signatures.
        /// </summary>
        public bool EnableLivenessAuthentication { get; set; }
        
        /// <summary>
        /// Defines whether ID scan authentication is enabled for accounts with access to electronic signatures.
        /// </summary>
        public bool EnableIdScanAuthentication { get; set; }

        /// <summary>
        /// Defines whether custom authentication methods can be selected.
        /// </summary>
        public bool AllowCustomAuthentication { get; set; }

        /// <summary>
        /// Defines if custom authentication methods are enabled by default.
        /// </summary>
        public bool DefaultCustomAuthentication { get; set; }

        /// <summary>
        /// Defines whether liveness is enabled with selfie authentication.
        /// </summary>
        public bool RequireLivenessOnSelfieAuthentication { get; set; }
        
        /// <summary>
        /// Defines whether liveness is enabled with Datavalid authentication.
        /// </summary>
        public bool RequireLivenessOnDatavalidAuthentication { get; set; }

        /// <summary>
        /// Defines whether Datavalid optional availability check is enabled for selfie authentication.
        /// </summary>
        public bool EnableDatavalidAvailabilityCheck { get; set; }

        /// <summary>
        /// Defines whether the platform will ask for signature by all users that create an account.
        /// </summary>
        public bool EnableElectronicSignatureOfTermsOfUse { get; set; }

        /// <summary>
        /// Defines if allows eletronic signature by default.
        /// </summary>
        public bool IsAllowedByDefault { get; set; }

        /// <summary>
        /// Defines if geolocation data is required for eletronic signatures.
        /// </summary>
        public bool IsGeolocationRequired { get; set; }

        /// <summary>
        /// Defines if geolocation data should be retrieved.
        /// </summary>
        public bool CollectGeolocation { get; set; }

        /// <summary>
        /// Defines if authentication is mandatory for eletronic signatures.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// URL with additional information about the electronic signature.
        /// </summary>
        public string AdditionalInfoUrl { get; set; }

        /// <summary>
        /// Defines if evidences should be hidden in Public Validation Page.
        /// </summary>
        public bool HideEvidencesInPublicValidation { get; set; }
    }
}
