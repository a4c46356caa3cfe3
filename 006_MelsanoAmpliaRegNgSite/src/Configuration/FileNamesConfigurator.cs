/*
 * Fills the localized names in FileNames as named options, and both supported names run the same
 * configure step. The default-named instance is built under the site's configured default culture.
 * The instance named Request is built with whatever culture is current when it is created. The
 * options system calls this for every named FileNames instance, so asking for any other name
 * throws NotSupportedException.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;
using System;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class FileNamesConfigurator : IConfigureNamedOptions<FileNames>
    {
        public const string RequestOptionsName = "Request";
        private readonly IStringLocalizer<FileNamesConfigurator> localizer;
        private readonly IOptions<GeneralConfig> generalConfig;
        public FileNamesConfigurator(IStringLocalizer<FileNamesConfigurator> localizer, IOptions<GeneralConfig> generalConfig)
        {
            this.localizer = localizer;
            this.generalConfig = generalConfig;
        }

        /// <summary>
        /// The plain IConfigureOptions entry point is treated as the default name and so takes the
        /// default-culture path.
        /// </summary>
        public void Configure(FileNames options)
            => Configure(Microsoft.Extensions.Options.Options.DefaultName, options);

        public void Configure(string name, FileNames options)
        {
            if (name == Microsoft.Extensions.Options.Options.DefaultName)
            {
                // Every lookup in configure runs inside the scope CreateContext returns, and the
                // scope is disposed right after.
                using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
                {
                    configure(options);
                }
            }
            else if (name == RequestOptionsName)
            {
                // There is no culture scope here, so the localizer resolves against the culture
                // current for the caller.
                configure(options);
            }
            else throw new NotSupportedException($"Unsupported options name: '{name}'");
        }

        /// <summary>
        /// Most names are the localized text of a resource key with a fixed extension appended: a
        /// key resolving to Agreement gives Agreement.pdf. Names with no extension added keep the
        /// bare text. LivenessAttemptNumber is read from the key AttemptNumber, not from a key
        /// matching its own name. With the default localizer an absent key returns the key itself,
        /// so Csr would become Csr.txt.
        /// </summary>
        private void configure(FileNames options)
        {
            options.Agreement = localizer["Agreement"] + ".pdf";
            options.AgreementPreview = localizer["AgreementPreview"] + ".pdf";
            options.Dossier = localizer["Dossier"] + ".pdf";
            options.AdditionalDossier = localizer["AdditionalDossier"];
            options.SignedValidationAgreement = localizer["SignedValidationAgreement"] + ".pdf";
            options.VideoConference = localizer["VideoConference"];
            options.VideoConferenceSubtitles = localizer["VideoConferenceSubtitles"];
            options.VideoConferencePhoto = localizer["VideoConferencePhoto"];
            options.AgreementSignature = localizer["AgreementSignature"] + ".pem";
            options.CertificateUsedForOnlineIssuance = localizer["CertificateUsedForOnlineIssuance"] + ".cer";
            options.RevocationRequestLetter = localizer["RevocationRequestLetter"] + ".pdf";
            options.Csr = localizer["Csr"] + ".txt";
            options.CumulativeCertificatesByTypeReport = localizer["CumulativeCertificatesByTypeReport"];
            options.OrderExport = localizer["OrderExport"];
            options.AuditTrail = localizer["AuditTrail"];
            options.SafSearchReportByOrderData = localizer["SafSearchReportByOrderData"];
            options.SafSearchReportByQuery = localizer["SafSearchReportByQuery"];
            options.LivenessImage = localizer["LivenessImage"];
            options.LivenessTrail = localizer["LivenessTrail"];
            options.FaceAuthenticationTrail = localizer["FaceAuthenticationTrail"];
            options.PreValidationDocumentCaptureTrail = localizer["PreValidationDocumentCaptureTrail"];
            options.LegacyLivenessTrail = localizer["LegacyLivenessTrail"];
            options.LivenessAttemptNumber = localizer["AttemptNumber"];
            options.DailyReport = localizer["DailyReport"];
            options.DocumentValidationReport = localizer["DocumentValidationReport"];
            options.VideoIdentificationReport = localizer["VideoIdentificationReport"];
            options.VideoIdentification = localizer["VideoIdentification"];
            options.RegistrationAgentsReport = localizer["RegistrationAgentsReport"];
            options.CarReport = localizer["CarReport"];
            options.OrdersReport = localizer["OrdersReport"];
            options.OrderTransactionsReport = localizer["OrderTransactionsReport"];
            options.PSBioReport = localizer["PSBioReport"];
            options.PSBioCpfExistsReport = localizer["PSBioCpfExistsReport"];
            options.DevicesReport = localizer["DevicesReport"];
        }
    }
}
