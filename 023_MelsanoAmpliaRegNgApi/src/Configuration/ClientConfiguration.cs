/*
 * Gathers client settings in one object: order and flavour configuration, branding, crypto device
 * providers, session timing, feature switches, and nested blocks for certificate types, video,
 * geolocation, Otp, Saf, audit, alerts and public contact data. Each bool member defaults to false
 * when not set.
 */
using Melsano.AmpliaRegNg.Api.Settings;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class ClientConfiguration
    {
        public OrderConfigModel OrderConfig { get; set; }

        public Flavours Flavour { get; set; }

        public FlavourConfigModel FlavourConfig { get; set; }

        public bool HidePoweredBy { get; set; }

        public string DeviceAuthenticationCertificatePolicy { get; set; }

        public List<CryptoDeviceProviders> AcceptedCryptoDeviceProviders { get; set; }

        /// <summary>
        /// Both timeouts are seconds stored as double, so fractional values such as 1.5 are
        /// allowed, and nothing in this class checks that the warning falls before the timeout.
        /// </summary>
        public double SessionTimeoutSeconds { get; set; }

        public double SessionTimeoutWarningSeconds { get; set; }

        public bool AddressLookupEnabled { get; set; }

        public string SiteVersion { get; set; }

        public CertificateTypeConfigModel CertificateType { get; set; }

        public VideoConferenceConfigModel VideoConference { get; set; }

        public VideoIdentificationConfigModel VideoIdentification { get; set; }

        public bool SuspectListEnabled { get; set; }

        public bool AuditTrailEnabled { get; set; }

        public List<KeyMediaTypes> EnabledKeyMediaTypes { get; set; }

        public SafConfigModel SafConfig { get; set; }

        public AuditConfigModel AuditConfig { get; set; }

        public bool AgentBiometricsEnabled { get; set; }

        public bool AgentCertificateEnabled { get; set; }

        /// <summary>
        /// A list in which each entry pairs an Otp purpose with its own length and delivery
        /// methods.
        /// </summary>
        public List<OtpConfigModel> OtpConfig { get; set; }

        public GeolocationConfigModel Geolocation { get; set; }

        public TelreToWidgetConfigModel TelreToWidget { get; set; }

        public bool ConfirmationRequireManualDocumentValidationEnabled { get; set; }

        public bool AutomaticallyFillIcaoWarningsWhenLivenessSucceded { get; set; }

        public bool CACertificateChainEnabled { get; set; }

        public bool UseApprovalDateAsIssuedDateOnReports { get; set; }

        public bool EnableHolderDeviceLookup { get; set; }

        public PublicContactConfigModel PublicContactConfig { get; set; }

        public AlertConfigModel AlertConfig { get; set; }
        public bool OnlineIssuanceEnabled { get; set; }
        public bool EnableRegistrationAgentRegulation { get; set; }
        public bool EnablePep { get; set; }
    }
}
