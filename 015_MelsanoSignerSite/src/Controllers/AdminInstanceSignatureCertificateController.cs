/*
 * Admin HTTP API for the instance signature certificate. It reports the certificate's status,
 * replaces it from a PFX and password, checks a PFX without storing it, removes the active entry,
 * lists the history and reactivates past entries, and sets the electronic signature mode and the
 * notification recipients. Each action requires ManageCertificate. Every change calls a service
 * first and then rebuilds the status from scratch. Most changes use getStatusAfterChangeAsync,
 * which adds the propagation delay to the status. Get and PutNotificationRecipients use
 * getStatusAsync directly and leave that delay unset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/admin/instance-signature-certificate")]
    public class AdminInstanceSignatureCertificateController : BusinessController
    {
        /// <summary>
        /// Owns the stored certificate entries. It also resolves the active source, and the status
        /// builder below calls it several times per request.
        /// </summary>
        private readonly InstanceSignatureCertificateService instanceSignatureCertificateService;
        private readonly ElectronicSignatureCertificateService electronicSignatureCertificateService;
        private readonly ElectronicSignatureModeService electronicSignatureModeService;
        private readonly InstanceSignatureCertificateNotifier notifier;
        private readonly ITimeService timeService;
        /// <summary>
        /// Supplies the time zone settings; both expiry dates pass through them before the
        /// milestone is computed.
        /// </summary>
        private readonly IOptions<GeneralConfig> generalConfig;

        #region constructor

        public AdminInstanceSignatureCertificateController(BusinessService businessService,
            InstanceSignatureCertificateService instanceSignatureCertificateService,
            ElectronicSignatureCertificateService electronicSignatureCertificateService,
            ElectronicSignatureModeService electronicSignatureModeService,
            InstanceSignatureCertificateNotifier notifier,
            ITimeService timeService,
            IOptions<GeneralConfig> generalConfig) : base(businessService)
        {
            this.instanceSignatureCertificateService = instanceSignatureCertificateService;
            this.electronicSignatureCertificateService = electronicSignatureCertificateService;
            this.electronicSignatureModeService = electronicSignatureModeService;
            this.notifier = notifier;
            this.timeService = timeService;
            this.generalConfig = generalConfig;
        }

        #endregion constructor

        /// <summary>
        /// Returns the current status without PropagationDelayInSeconds, because nothing has
        /// changed.
        /// </summary>
        [HttpGet]
        [RequirePermission(Permissions.ManageCertificate)]
        public async Task<InstanceSignatureCertificateStatusModel> Get()
        {
            var model = await getStatusAsync();

            return model;
        }

        [HttpPut]
        [RequirePermission(Permissions.ManageCertificate)]
        public async Task<InstanceSignatureCertificateStatusModel> Put(
            ReplaceInstanceSignatureCertificateRequest request)
        {
            // The null-conditional access sends null Pfx and Password to the service when the body
            // is missing, so the service decides how to reject empty input.
            await this.instanceSignatureCertificateService.ReplaceAsync(request?.Pfx, request?.Password);

            // Reads the status again after the replacement, so the response describes the new
            // certificate and includes the propagation delay.
            var model = await getStatusAfterChangeAsync();

            return model;
        }

        /// <summary>
        /// Synchronous check of a PFX and password that stores nothing; a missing body reaches the
        /// service as two nulls, as in Put.
        /// </summary>
        [HttpPost("validate")]
        [RequirePermission(Permissions.ManageCertificate)]
        public InstanceSignatureCertificateValidationModel Validate(ReplaceInstanceSignatureCertificateRequest request)
        {
            return this.instanceSignatureCertificateService.Validate(request?.Pfx, request?.Password);
        }

        [HttpDelete]
        [RequirePermission(Permissions.ManageCertificate)]
        public async Task<InstanceSignatureCertificateStatusModel> Delete()
        {
            await this.instanceSignatureCertificateService.RemoveActiveEntryAsync();

            var model = await getStatusAfterChangeAsync();

            return model;
        }

        [HttpGet("history")]
        [RequirePermission(Permissions.ManageCertificate)]
        public async Task<List<InstanceSignatureCertificateHistoryItemModel>> ListHistory()
        {
            var history = await this.instanceSignatureCertificateService.ListHistoryAsync();

            return history;
        }

        [HttpGet("entries/{id}")]
        [RequirePermission(Permissions.ManageCertificate)]
        public async Task<InstanceSignatureCertificateDetailsModel> GetEntry(System.Guid id)
        {
            var model = await this.instanceSignatureCertificateService.GetEntryDetailsAsync(id);

            return model;
        }

        [HttpPost("entries/{id}/activate")]
        [RequirePermission(Permissions.ManageCertificate)]
        public async Task<InstanceSignatureCertificateStatusModel> ActivateEntry(System.Guid id)
        {
            // Reactivates a history entry chosen by its id, then reports the resulting status with
            // the propagation delay.
            await this.instanceSignatureCertificateService.ReactivateEntryAsync(id);

            var model = await getStatusAfterChangeAsync();

            return model;
        }

        [HttpPut("mode")]
        [RequirePermission(Permissions.ManageCertificate)]
        public async Task<InstanceSignatureCertificateStatusModel> PutMode(UpdateElectronicSignatureModeRequest request)
        {
            // Saves the mode and returns the status with the propagation delay, so it also shows
            // the resulting mode source.
            await this.electronicSignatureModeService.SetAsync(request.Mode);

            var model = await getStatusAfterChangeAsync();

            return model;
        }

        [HttpPut("notification-recipients")]
        [RequirePermission(Permissions.ManageCertificate)]
        public async Task<InstanceSignatureCertificateStatusModel> PutNotificationRecipients(
            UpdateInstanceSignatureCertificateNotificationRecipientsRequest request)
        {
            // Returns the plain status, without PropagationDelayInSeconds, unlike the other
            // changes.
            await this.notifier.SetRecipientsAsync(request?.Emails);

            var model = await getStatusAsync();

            return model;
        }

        /// <summary>
        /// Same as getStatusAsync, plus the service's PropagationDelayInSeconds, for responses that
        /// follow a change.
        /// </summary>
        private async Task<InstanceSignatureCertificateStatusModel> getStatusAfterChangeAsync()
        {
            var model = await getStatusAsync();

            model.PropagationDelayInSeconds = this.instanceSignatureCertificateService
                .PropagationDelayInSeconds;

            return model;
        }

        /// <summary>
        /// Fills the mode, the timestamper flag and the recipients first. It then picks the
        /// certificate through one of three cases and, when a certificate is found, adds its
        /// details and expiry data.
        /// </summary>
        private async Task<InstanceSignatureCertificateStatusModel> getStatusAsync()
        {
            var (mode, modeSource) = await this.electronicSignatureModeService.GetAsync();

            var model = new InstanceSignatureCertificateStatusModel
            {
                ConfigurationCertificateIgnored =
                    await this.instanceSignatureCertificateService.IsConfigurationCertificateIgnoredAsync(),
                ElectronicSignatureMode = mode,
                ElectronicSignatureModeSource = modeSource,
                IsTimestamperEnabled = this.electronicSignatureModeService.IsTimestamperEnabled,
                NotificationRecipients = await this.notifier.GetRecipientsAsync(),
            };

            // The undecryptable check runs first; the active source is resolved only when that
            // check returns null, so at most one of the two is set.
            var undecryptableCertificate = await this.instanceSignatureCertificateService
                .GetActiveCertificateIfPasswordCannotBeDecryptedAsync();
            var source = undecryptableCertificate == null
                ? await this.instanceSignatureCertificateService.ResolveActiveSourceAsync()
                : null;

            Pki.PKCertificate certificate;
            // Case 1: a stored certificate whose password cannot be decrypted is still shown,
            // reported as managed and registered in the administration panel, with the flag set
            // for the UI.
            if (undecryptableCertificate != null)
            {
                model.Source = InstanceSignatureCertificateSources.RegisteredInAdministrationPanel;
                model.IsManaged = true;
                model.PasswordCannotBeDecrypted = true;
                certificate = undecryptableCertificate;
            }
            else if (source == null)
            {
                model.Source = InstanceSignatureCertificateSources.AutoGenerated;
                model.IsManaged = false;
                certificate = await this.electronicSignatureCertificateService
                    .GetAutoGeneratedCertificateIfExistsAsync();
            }
            else
            {
                // Case 3: a managed source, such as configuration or the admin panel, supplies
                // both the certificate and the key entry count.
                model.Source = source.Source;
                model.IsManaged = true;
                certificate = await this.instanceSignatureCertificateService.GetManagedCertificateAsync();
                model.KeyEntryCount = await this.instanceSignatureCertificateService.GetManagedKeyEntryCountAsync();

                // Replacement details exist only for certificates registered in the panel; when
                // the service returns null, both fields stay null.
                if (source.Source == InstanceSignatureCertificateSources.RegisteredInAdministrationPanel)
                {
                    var replacementInfo = await this.instanceSignatureCertificateService
                        .GetActiveReplacementInfoAsync();
                    model.LastReplacementDate = replacementInfo?.ReplacedAt;
                    model.LastReplacedByName = replacementInfo?.ReplacedByAgentName;
                }
            }

            // In any of the three cases a null certificate ends here with Source set to None,
            // overwriting the source chosen above. The certificate fields are left unset.
            if (certificate == null)
            {
                model.Source = InstanceSignatureCertificateSources.None;
                return model;
            }

            // Both instants are converted to the configured default time zone before the
            // calculation, so the day count follows that zone's calendar and not UTC.
            var milestone = CertificateExpirationMilestoneCalculator.Compute(
                certificate.ValidityEnd.ToDefaultTimeZone(generalConfig),
                this.timeService.GetDateNow().ToDefaultTimeZone(generalConfig),
                model.Source);

            model.SubjectDisplayName = certificate.SubjectDisplayName;
            model.IssuerDisplayName = certificate.IssuerDisplayName;
            // The "X" format writes the serial number as uppercase hexadecimal.
            model.SerialNumber = certificate.SerialNumber.ToString("X");
            model.ThumbprintSha256 = InstanceSignatureCertificateAuditFormatter
                .FormatThumbprint(certificate.ThumbprintSHA256);
            model.ValidityStart = certificate.ValidityStart;
            model.ValidityEnd = certificate.ValidityEnd;
            model.DaysUntilExpiration = milestone.DaysRemaining;
            // IsExpired compares the raw instants without time zone conversion, and it is true at
            // the exact end instant because of <=.
            model.IsExpired = certificate.ValidityEnd <= this.timeService.GetDateNow();
            model.WarningLevel = milestone.WarningLevel;
            // Only the encoded public certificate is sent, as base64; no key material is included.
            model.PublicPartBase64 = System.Convert.ToBase64String(certificate.EncodedValue);

            return model;
        }
    }
}
