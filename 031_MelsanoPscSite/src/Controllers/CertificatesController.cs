/*
 * Serves HTTP endpoints for certificates paired with users: listing, detail lookups, PIN/PUK and
 * SMS auth number changes, activation and deactivation, and certificate notifications. Most
 * actions first resolve the caller's user and device with BusinessService.CheckUserDeviceAsync.
 * They then check the user's pairing with the certificate through userService, load the managed
 * certificate from certificateManagementService, and shape the reply with ModelConverter.
 * Session-based actions read a usage or SMS authentication session, run the operation, and delete
 * the session data only once the operation returns. The SMS auth number change takes two calls:
 * the start stores the returned session on the usage session, and the confirmation reads it back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Amplia.Client.CertificateManagement;
using ManagedCertificateSmsAuthNumberChangeSession = Melsano.Amplia.Client.ManagedCertificateSmsAuthNumberChangeSession;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Certificates;
using Melsano.Psc.Api.CertificateNotifications;
using Melsano.Psc.Api.ManagedCertificates;
using Melsano.Psc.Api.OtpClients;
using Melsano.Psc.Api.PendingSignatures;
using Melsano.Psc.Site.Authorization;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Entities = Melsano.Psc.Site.Entities;

namespace Melsano.Psc.Site.Controllers
{
    [Route("api/certificates")]
    [ApiController]
    public class CertificatesController : BusinessController
    {
        private readonly ModelConverter mc;
        private readonly ExceptionBuilder exception;
        private readonly UserService userService;
        private readonly UserRepository userRepository;
        private readonly DeviceService deviceService;
        private readonly CertificateService certificateService;
        private readonly CertificateRepository certificateRepository;
        private readonly CertificateNotificationRepository certificateNotificationRepository;
        private readonly CertificateNotificationService certificateNotificationService;
        private readonly SmsAuthenticationSessionService smsAuthenticationSessionService;
        private readonly CertificateUsageSessionService certificateUsageSessionService;
        private readonly IAmpliaCertificateManagementService certificateManagementService;
        private readonly IAuthorizationService authService;
        private readonly ILogger<CertificatesController> logger;

        /// <summary>
        /// businessService goes to the base class and is reached as BusinessService, which most
        /// actions use for caller, device and agent checks.
        /// </summary>
        public CertificatesController(ModelConverter mc, ExceptionBuilder exception, BusinessService businessService,
            UserService userService, UserRepository userRepository, DeviceService deviceService,
            CertificateService certificateService, CertificateRepository certificateRepository,
            CertificateNotificationRepository certificateNotificationRepository,
            CertificateNotificationService certificateNotificationService,
            SmsAuthenticationSessionService smsAuthenticationSessionService,
            CertificateUsageSessionService certificateUsageSessionService,
            IAmpliaCertificateManagementService certificateManagementService, IAuthorizationService authService,
            ILogger<CertificatesController> logger
            )
            : base(businessService)
        {
            this.mc = mc;
            this.exception = exception;
            this.userService = userService;
            this.userRepository = userRepository;
            this.deviceService = deviceService;
            this.certificateService = certificateService;
            this.certificateRepository = certificateRepository;
            this.certificateNotificationRepository = certificateNotificationRepository;
            this.certificateNotificationService = certificateNotificationService;
            this.smsAuthenticationSessionService = smsAuthenticationSessionService;
            this.certificateUsageSessionService = certificateUsageSessionService;
            this.certificateManagementService = certificateManagementService;
            this.authService = authService;
            this.logger = logger;
        }

        [HttpGet]
        public async Task<List<CertificateLegacyModel>> List()
        {
            // The device can be null here, hence device?.Id; the legacy model is built against the
            // current device, if any.
            var (user, device) = await BusinessService.CheckUserDeviceAsync(Request);
            var certs = await certificateRepository.SelectPairedWithUserByUserIdAsync(user.Id);

            return certs.ConvertAll(c => mc.ToLegacyModel(c, device?.Id));
        }

        /// <summary>
        /// The leading slash makes this route absolute, so it ignores the "api/certificates"
        /// prefix; the v2 summary carries no device information.
        /// </summary>
        [HttpGet("/api/v2/certificates")]
        public async Task<List<CertificateSummary>> List2()
        {
            var (user, _) = await BusinessService.CheckUserDeviceAsync(Request);
            var certs = await certificateRepository.SelectPairedWithUserByUserIdAsync(user.Id);

            return certs.ConvertAll(c => mc.ToSummary(c));
        }

        [RequirePermission(Permissions.SubscriptionReport, true)]
        [HttpGet("all")]
        public async Task<PaginatedSearchResponse<CertificateSummary>> ListAll([FromQuery] PaginatedSearchParams searchParams)
        {
            // Paging and filtering are handled entirely by the repository; no user or device check
            // is made, only the SubscriptionReport permission.
            return await certificateRepository.SelectPaginatedAsync(searchParams);
        }

        [RequirePermission(Permissions.SubscriptionReport, true)]
        [HttpGet("{identifier}")]
        public async Task<CertificateModel> Get(string identifier)
        {
            var (_, device) = await BusinessService.CheckUserDeviceAsync(Request);

            var cert = await certificateRepository.SelectByIdentifierRequiredAsync(identifier);
            var managedCert = await certificateManagementService.GetAsync(cert.ManagedCertificateId);

            var pairedUsers = await certificateRepository.SelectCertificatePairedUsersAsync(cert.Id);

            // The caller may have no device, so the paired-device record is looked up only when
            // one was resolved and is otherwise passed to the converter as null.
            Entities.PairedDevice pairedDevice = device != null
                ? await certificateRepository.SelectCertificatePairedDeviceAsync(cert.Id, device.Id)
                : null;

            return mc.ToModel(cert, managedCert, pairedUsers, pairedDevice);
        }

        [HttpPut]
        public async Task<ChangeCertificatePinPukModel> UpdatePinPuk([FromBody] ChangeCertificatePinPukData data)
        {
            // With ensureValidDevice set, the device.Id reads below have no null check, unlike in
            // Get.
            var (user, device) = await BusinessService.CheckUserDeviceAsync(Request, ensureValidDevice: true);

            // The usage session is bound to this device and user, and pairing with the certificate
            // is checked while loading it.
            var (sessionData, session) = await certificateUsageSessionService.GetAsync(data.CertificateUsageSession,
                deviceId: device.Id, user, checkUserPairing: true);

            // IsPuk says whether the supplied secret is the PUK or the PIN, and that kind is
            // passed to the update along with the new values.
            var puk = data.IsPuk
                ? PinOrPuk.FromPuk(data.PinOrPuk)
                : PinOrPuk.FromPin(data.PinOrPuk);

            var result = await certificateService.UpdateCertificatePinPukAsync(session, sessionData,
                puk, data.NewPin, data.NewPuk);

            // The session data is deleted only after the update returns; if the update throws,
            // this line is skipped and the session data stays.
            await certificateUsageSessionService.DeleteSessionDataAsync(sessionData);

            return mc.ToModel(result);
        }

        [HttpPost("sms-auth-number")]
        public async Task StartSmsAuthNumberUpdate([FromBody] StartSmsAuthNumberChangeData data)
        {
            var (user, device) = await BusinessService.CheckUserDeviceAsync(Request, ensureValidDevice: true);

            var (sessionData, session) = await certificateUsageSessionService.GetAsync(data.CertificateUsageSession,
                deviceId: device.Id, user, checkUserPairing: true);

            // The session returned by the start call is not returned to the client but saved on
            // the usage session with UpdateAmpliaSessionAsync.
            var amplaSession = await certificateManagementService.StartSmsAuthNumberChangeAsync(session,
                data.NewSmsAuthNumber, data.SignatureForSmsAutofill);

            await certificateUsageSessionService.UpdateAmpliaSessionAsync(sessionData, amplaSession);

        }

        [HttpPost("sms-auth-number/confirmation")]
        public async Task<ConfirmSmsAuthNumberChangeModel> ConfirmSmsAuthNumberUpdate(
            [FromBody] ConfirmSmsAuthNumberChangeData data)
        {
            var (user, device) = await BusinessService.CheckUserDeviceAsync(Request, ensureValidDevice: true);

            // The typed GetAsync reads the usage session back as a
            // ManagedCertificateSmsAuthNumberChangeSession, so the usage session is expected to
            // hold the change session stored by StartSmsAuthNumberUpdate.
            var (sessionData, amplaSession) = await certificateUsageSessionService
                .GetAsync<ManagedCertificateSmsAuthNumberChangeSession>(data.CertificateUsageSession, deviceId: device.Id, user, checkUserPairing: true);

            var result = await certificateService.ConfirmSmsAuthNumberChangeAsync(amplaSession, data.Code);

            // Once the code is confirmed the usage session is consumed, so a second confirmation
            // with the same token does not find it.
            await certificateUsageSessionService.DeleteSessionDataAsync(sessionData);

            return result;
        }

        [HttpGet("information")]
        public async Task<ManagedCertificateInfoModel> GetManagedCertificateInfoByOrderNumber(
            [FromQuery] string orderNumber, [FromQuery] string identifier)
        {
            // Person agents are checked as users and must be paired with the certificate. Any
            // other agent instead needs ApplicationReport on the root subscription, and user stays
            // default.
            var isPerson = BusinessService.CurrentAgent.Type == AgentTypes.Person;
            var (user, _) = isPerson
                ? await BusinessService.CheckUserDeviceAsync(Request)
                : default;
            if (!isPerson)
                await authService.RequirePermissionAsync(User, SubscriptionSpecifier.Root, Permissions.ApplicationReport);

            // An error is recorded on both fields, so EnsureValidModel below reports both when
            // neither query value was sent.
            if (orderNumber == null && identifier == null)
            {
                BusinessService.AddModelError(nameof(orderNumber), "identifier or orderNumber must be specified");
                BusinessService.AddModelError(nameof(identifier), "identifier or orderNumber must be specified");
            }

            BusinessService.EnsureValidModel();

            // identifier wins when both are given: identifier "A" with orderNumber "B" looks up by
            // "A" and ignores "B".
            var cert = identifier != null
                ? await certificateRepository.SelectByIdentifierRequiredAsync(identifier)
                : await certificateRepository.SelectByOrderNumberRequiredAsync(orderNumber);

            if (isPerson)
                await userService.EnsureUserIsPairedWithCertificateAsync(user, cert.Id);

            var managedCert = await certificateManagementService.GetAsync(cert.ManagedCertificateId);
            // The cached flag is only ever moved from false to true here, when the managed
            // certificate reports its key deleted; a true cache value is never reset.
            if (!cert.IsKeyDeleted && managedCert.IsKeyDeleted)
            {
                // Update cache value, ignoring errors
                try { await certificateRepository.MarkKeyDeletedAsync(cert, true); }
                catch (Exception ex)
                {
                    // No need to abort
                    logger.LogWarning(ex, "Error updating IsKeyDeleted cache for certificate {CertificateId}", cert.Id);
                }
            }

            // The reply is built from the freshly loaded managed certificate plus the local
            // record, whether or not the cache update succeeded.
            return mc.ToManagedCertificateInfoModel(managedCert, cert);
        }

        [HttpGet("{certificateId}/metadata")]
        public async Task<ManagedCertificateMetadataModel> GetManagedCertificateMetadata([FromRoute] Guid certificateId)
        {
            var (user, device) = await BusinessService.CheckUserDeviceAsync(Request, ensureValidDevice: true);

            var cert = await certificateRepository.SelectByIdRequiredAsync(certificateId);
            await userService.EnsureUserIsPairedWithCertificateAsync(user, cert.Id);

            var managedCert = await certificateManagementService.GetAsync(cert.ManagedCertificateId);
            // The two-letter language of the current thread culture picks the metadata language; a
            // culture of "pt-BR" gives "pt".
            var uiLanguage = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            return mc.ToModel(managedCert.Metadata, uiLanguage);
        }

        [HttpGet("{certificateId}/content")]
        public async Task<ManagedCertificateContentModel> GetManagedCertificateBytes([FromRoute] Guid certificateId)
        {
            // No ensureValidDevice here, unlike the metadata and PIN/PUK policy actions, so a user
            // without a valid device can still fetch the content.
            var (user, _) = await BusinessService.CheckUserDeviceAsync(Request);

            var cert = await certificateRepository.SelectByIdRequiredAsync(certificateId);
            await userService.EnsureUserIsPairedWithCertificateAsync(user, cert.Id);

            var managedCert = await certificateManagementService.GetAsync(cert.ManagedCertificateId);
            return mc.ToContentModel(managedCert);
        }

        [HttpGet("{certificateId}/pin-puk-policy")]
        public async Task<PinPukPolicyModel> GetPinPukPolicy([FromRoute] Guid certificateId)
        {
            var (user, _) = await BusinessService.CheckUserDeviceAsync(Request, ensureValidDevice: true);

            var cert = await certificateRepository.SelectByIdRequiredAsync(certificateId);
            await userService.EnsureUserIsPairedWithCertificateAsync(user, cert.Id);

            // PIN and PUK policies come from the managed certificate service in one call and are
            // converted together.
            var policies = await certificateManagementService.GetPasswordPoliciesAsync(cert.ManagedCertificateId);
            return mc.ToModel(policies.PinPolicy, policies.PukPolicy);
        }

        [HttpPost("certificate-deactivation")]
        public async Task DeactivateCertificate([FromBody] CertificateDeactivationData data)
        {
            var (user, device) = await BusinessService.CheckUserDeviceAsync(Request, ensureValidDevice: true);

            // The SMS authentication session is bound to the device and the user's Subject, with
            // the final flag set to true.
            var (sessionData, amplaSession) = await smsAuthenticationSessionService.GetAsync(
                data.SmsAuthenticationSession, device.Id, user.Subject, true);

            var toBeRemovedPairedUser = await userRepository.SelectPairedUserWithPairedDevicesByPairedUserIdAsync(data.PairedUserId);
            // The caller must be paired with the same certificate as the paired user being
            // removed.
            await userService.EnsureUserIsPairedWithCertificateAsync(user, toBeRemovedPairedUser.CertificateId);

            // The SMS session's managed certificate must map to the certificate of the paired user
            // being removed. Otherwise CannotDeactivateCertificate is thrown, so an SMS session
            // opened for one certificate cannot deactivate another.
            var toBeRemovedUserCert = await certificateRepository.SelectByManagedCertificateIdRequiredAsync(sessionData.ManagedCertificateId);
            if (toBeRemovedUserCert.Id != toBeRemovedPairedUser.CertificateId)
                throw exception.Api(ErrorCodes.CannotDeactivateCertificate, null);

            await certificateService.DeactivateCertificateAsync(toBeRemovedPairedUser);

            // Invalida a sessão porque o certificado era do SMS Auth Number usado e a operação bem sucedida
            await smsAuthenticationSessionService.DeleteSessionDataAsync(sessionData);
        }

        [HttpPost("certificate-activation")]
        public async Task<OtpClientModel> ActivateCertificate([FromBody] CertificateActivationData data)
        {
            var (user, device) = await BusinessService.CheckUserDeviceAsync(Request, ensureValidDevice: true);

            // The fourth argument, in the position named checkUserPairing in the other calls, is
            // false here, so pairing is not checked while loading this session.
            var (sessionData, amplaSession) = await certificateUsageSessionService.GetAsync(
                data.CertificateUsageSession, device.Id, user, false, true);

            // Activation takes the Amplia session, the session data and the user, and its result
            // is returned to the client as an OTP client model.
            var otpClient = await certificateService.ActivateCertificateAsync(amplaSession, sessionData, user);

            await certificateUsageSessionService.DeleteSessionDataAsync(sessionData);

            return mc.ToModel(otpClient);
        }

        [HttpGet("{certificateId}/notifications")]
        public async Task<List<CertificateNotificationSummary>> GetCertificateNotifications([FromRoute] Guid certificateId,
            [FromQuery] CertificateNotificationStatus? status = null)
        {
            var (user, _) = await BusinessService.CheckUserDeviceAsync(Request);
            // Pairing is checked against the route id directly, without first loading the
            // certificate.
            await userService.EnsureUserIsPairedWithCertificateAsync(user, certificateId);

            // Without a status every notification of the certificate is returned; with one, only
            // those in that status.
            var notifications = status.HasValue
                ? await certificateNotificationRepository.SelectByCertificateIdAndStatusAsync(certificateId, status.Value)
                : await certificateNotificationRepository.SelectByCertificateIdAsync(certificateId);

            return notifications.ConvertAll(n => mc.ToSummary(n));
        }

        [HttpPost("{certificateId}/notifications/{notificationId}/rejection")]
        public async Task DiscardCertificateNotification([FromRoute] Guid certificateId, [FromRoute] Guid notificationId)
        {
            var (user, _) = await BusinessService.CheckUserDeviceAsync(Request);
            await userService.EnsureUserIsPairedWithCertificateAsync(user, certificateId);

            // The lookup is keyed on both the notification id and the certificate id, so a
            // notificationId belonging to another certificate does not match.
            var notification = await certificateNotificationRepository.SelectByIdAndCertificateIdRequiredAsync(notificationId, certificateId);
            await certificateNotificationService.DiscardAsync(notification);
        }

        [HttpPost("{certificateId}/notifications")]
        [RequirePermission(Permissions.ApplicationReport, true)]
        public async Task CreateReminderNotification([FromRoute] Guid certificateId,
            [FromBody] CertificateNotificationData certificateNotificationData)
        {
            // Besides the ApplicationReport permission, the caller must be an application agent,
            // so person users cannot create reminders.
            BusinessService.EnsureAgentIsApplication();

            var cert = await certificateRepository.SelectByIdRequiredAsync(certificateId);
            await certificateNotificationRepository.CreateReminderNotificationAsync(cert, certificateNotificationData, true);
        }

        [HttpPost("{certificateId}/pending-signatures")]
        [RequirePermission(Permissions.ApplicationReport, true)]
        public async Task CreatePendingSignature([FromRoute] Guid certificateId, [FromBody] PendingSignatureData pendingSignatureData)
        {
            BusinessService.EnsureAgentIsApplication();

            // The certificate is loaded first, so an unknown certificateId stops here before any
            // notification is created.
            var cert = await certificateRepository.SelectByIdRequiredAsync(certificateId);
            // A pending signature is stored as a certificate notification, through the same
            // repository as reminders.
            await certificateNotificationRepository.CreatePendingSignatureNotificationAsync(cert, pendingSignatureData, true);
        }
    }
}
