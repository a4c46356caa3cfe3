/*
 * Holds general site settings as one options object, most of them flags and defaults that other
 * parts of the site read. Each duration is stored as a TimeSpan and paired with a numeric property
 * in minutes or seconds, so a configuration source can give a plain number. Both members of a pair
 * read and write the same TimeSpan, so setting either one replaces the other. The two obsolete
 * device certificate ids are still read by DeviceCertificatesConfigurator as a fallback when the
 * newer device certificate section leaves its ids unset.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class AppGeneralConfig
    {
        public Flavours Flavour { get; set; } = Melsano.AmpliaRegNg.Api.Flavours.Ampliatrust;
        public Flavours? LoginFlavour { get; set; }
        public bool HidePoweredBy { get; set; }

        /// <summary>
        /// Kept because DeviceCertificatesConfigurator copies it into DeviceCertificatesConfig.CAId
        /// when that section gives no non-empty id.
        /// </summary>
        [Obsolete("Use DeviceCertificatesConfig.CAId instead")]
        public Guid DeviceCertificateAmpliaCaId { get; set; }

        [Obsolete("Use DeviceCertificatesConfig.TemplateId instead")]
        public Guid DeviceCertificateAmpliaTemplateId { get; set; }

        public TimeSpan BiometricTokenExpiration { get; set; } = TimeSpan.FromHours(12);
        /// <summary>
        /// Minutes view of BiometricTokenExpiration: the default of 12 hours reads as 720, and
        /// setting 30 stores a 30 minute TimeSpan.
        /// </summary>
        public double BiometricTokenExpirationMinutes
        {
            get => BiometricTokenExpiration.TotalMinutes;
            set => BiometricTokenExpiration = TimeSpan.FromMinutes(value);
        }

        public TimeSpan DeviceTokenExpiration { get; set; } = TimeSpan.FromHours(12);
        public double DeviceTokenExpirationMinutes
        {
            get => DeviceTokenExpiration.TotalMinutes;
            set => DeviceTokenExpiration = TimeSpan.FromMinutes(value);
        }

        public TimeSpan DeviceAuthenticationTimeout { get; set; } = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Unlike the token pairs, this one is in seconds: the default of 15 minutes reads as 900,
        /// and setting 90 stores 1 minute 30 seconds.
        /// </summary>
        public double DeviceAuthenticationTimeoutSeconds
        {
            get => DeviceAuthenticationTimeout.TotalSeconds;
            set => DeviceAuthenticationTimeout = TimeSpan.FromSeconds(value);
        }
        public string DeviceAuthenticationCertificatePolicy { get; set; } = "1.3.6.1.4.1.46332.3.3";

        public string? AcceptedCryptoDeviceProviders { get; set; }
        /// <summary>
        /// Parsing of the raw AcceptedCryptoDeviceProviders string, including a null value, is left
        /// entirely to Util.ParseEnumListOrAll.
        /// </summary>
        public List<CryptoDeviceProviders> GetAcceptedCryptoDeviceProviderList()
            => Util.ParseEnumListOrAll<CryptoDeviceProviders>(AcceptedCryptoDeviceProviders);

        public DocumentGenerators DocumentGenerator { get; set; }
        public bool UseAuthorityLogosOnDocumentGeneration { get; set; }

        public TimeSpan SessionTimeout { get; set; } = TimeSpan.FromMinutes(5);
        public double SessionTimeoutMinutes
        {
            get => SessionTimeout.TotalMinutes;
            set => SessionTimeout = TimeSpan.FromMinutes(value);
        }

        public TimeSpan SessionTimeoutWarning { get; set; } = TimeSpan.FromSeconds(60);
        /// <summary>
        /// This is a seconds view, kept apart from the minutes-based SessionTimeoutMinutes: with
        /// the defaults, this reads as 60 and SessionTimeoutMinutes reads as 5.
        /// </summary>
        public double SessionTimeoutWarningSeconds
        {
            get => SessionTimeoutWarning.TotalSeconds;
            set => SessionTimeoutWarning = TimeSpan.FromSeconds(value);
        }

        public TimeSpan ExportedFileTicketValidity { get; set; } = TimeSpan.FromMinutes(60);
        public double ExportedFileTicketValidityMinutes
        {
            get => ExportedFileTicketValidity.TotalMinutes;
            set => ExportedFileTicketValidity = TimeSpan.FromMinutes(value);
        }

        public System.IO.Compression.CompressionLevel ZipCompressionLevel = CompressionLevel.Fastest;

        public bool EnableRolesConflict { get; set; } = true;

        public bool DenySelfOperations { get; set; }

        public bool AgentCertificateEnabled { get; set; }

        public bool OnlineIssuanceEnabled { get; set; }

        public bool AutomaticallyFillIcaoWarningsWhenLivenessSucceded { get; set; } = true;

        public bool AutomaticallyFillIcaoWarningsOnPreValidation { get; set; } = true;

        public string? HsmSerialNumber { get; set; }
        public bool CACertificateChainEnabled { get; set; }

        public bool EnableSelfOrdersFilter { get; set; }
        public bool UseApprovalDateAsIssuedDateOnReports { get; set; }

        public bool EnableHolderDeviceLookup { get; set; }
        public bool EnableRegistrationAgentRegulation { get; set; }
        public bool EnableOneIdentifierPerEmail { get; set; }
        public bool EnablePep { get; set; }
    }
}
