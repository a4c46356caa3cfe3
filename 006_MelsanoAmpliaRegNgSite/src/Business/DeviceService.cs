/*
 * Manages devices of a registration authority from enrollment through authentication. EnrollAsync
 * stores the device's CSR in blob storage under its thumbprint and creates a Pending device. An
 * Approve action in CreateActionAsync reads that CSR back, has Amplia issue a certificate, and
 * marks the device Active. CompleteEnrollmentAsync then hands the certificate to the device.
 * Authentication is a challenge-response: StartAuthentication returns a protected state holding a
 * random nonce, and CompleteAuthenticationAsync checks the device's signature over it, enforces
 * audit rules, records the nonce as used and returns a protected device token.
 * GetDeviceByTokenAsync reads that token back from the Device-Token header on later requests.
 * Changes go to the shared dbContext and are persisted by SaveChangesAsync.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Client;
using Melsano.Audit.Api.Organizations;
using Melsano.Audit.Api.Scans;
using Melsano.Audit.Api.Workstations;
using Melsano.Audit.Client;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Devices;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Pki;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using RT.Comb;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using DigestAlgorithmAndValueModel = Melsano.AmpliaRegNg.Api.DigestAlgorithmAndValueModel;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;

namespace Melsano.AmpliaRegNg.Site.Business
{
    /// <summary>
    /// Implements logic for device management
    /// </summary>
    public class DeviceService
    {
        /// <summary>
        /// Used both to compute the hash the device is asked to sign and to verify its signature
        /// over the nonce, so changing it affects both ends of the authentication flow at once.
        /// </summary>
        private static readonly DigestAlgorithm NonceSignatureDigestAlg = DigestAlgorithm.SHA256;

        private readonly AppDbContext dbContext;
        private readonly BlobStorage blobStorage;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<DeviceCertificatesConfig> deviceCertificatesConfig;
        private readonly IDataProtectionProvider dataProtectionProvider;

        private readonly DeviceRepository deviceRepository;
        private readonly IAmpliaService ampliaService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly RegistrationAgentRepository registrationAgentRepository;
        private readonly RequestContext requestContext;

        /// <summary>
        /// Created on first use by StartAuthentication, once per service instance.
        /// </summary>
        private readonly Lazy<RandomNumberGenerator> randomNumberGenerator = new Lazy<RandomNumberGenerator>(RandomNumberGenerator.Create);

        private readonly IStringLocalizer<RegistrationAuthorityService> localizer;
        private readonly ICombProvider combProvider;
        private readonly ModelConverter mc;
        private readonly EntitiesRepository entitiesRepository;
        private readonly ITimeProvider timeProvider;
        private readonly IOptions<AuditOptions> auditConfig;
        private readonly IOptions<AuditConfig> appAuditConfig;
        private readonly IAuditService auditService;
        private readonly AuthorityService authorityService;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly ReportsService reportsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceService"/> class.
        /// </summary>
        /// <param name="dbContext">A <see cref="AppDbContext"/> to interact with the database.</param>
        /// <param name="blobStorage">An object to deal with file system, to storage files like certificates and CSRs.</param>
        /// <param name="appGeneralConfig">An object containing settings.</param>
        /// <param name="deviceCertificatesConfig">Configuration for the certificate used by devices.</param>
        /// <param name="dataProtectionProvider">An object to encode and decode cookies used for device authentication.</param>
        /// <param name="deviceRepository">An object to interact with <see cref="Device"/> entities in the data storage.</param>
        public DeviceService(
            AppDbContext dbContext,
            BlobStorage blobStorage,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IOptions<DeviceCertificatesConfig> deviceCertificatesConfig,
            IDataProtectionProvider dataProtectionProvider,
            DeviceRepository deviceRepository,
            IAmpliaService ampliaService,
            IHttpContextAccessor httpContextAccessor,
            RegistrationAgentRepository registrationAgentRepository,
            RequestContext requestContext,
            IStringLocalizer<RegistrationAuthorityService> localizer,
            IOptions<GeneralConfig> generalConfig,
            ICombProvider combProvider,
            ModelConverter mc,
            EntitiesRepository entitiesRepository,
            ITimeProvider timeProvider,
            IOptions<AuditOptions> auditConfig,
            IOptions<AuditConfig> appAuditConfig,
            IAuditService auditService,
            AuthorityService authorityService,
            ReportsService reportsService)
        {
            this.dbContext = dbContext;
            this.blobStorage = blobStorage;
            this.appGeneralConfig = appGeneralConfig;
            this.deviceCertificatesConfig = deviceCertificatesConfig;
            this.dataProtectionProvider = dataProtectionProvider;
            this.deviceRepository = deviceRepository;
            this.ampliaService = ampliaService;
            this.httpContextAccessor = httpContextAccessor;
            this.registrationAgentRepository = registrationAgentRepository;
            this.requestContext = requestContext;
            this.localizer = localizer;
            this.generalConfig = generalConfig;
            this.combProvider = combProvider;
            this.mc = mc;
            this.entitiesRepository = entitiesRepository;
            this.timeProvider = timeProvider;
            this.auditConfig = auditConfig;
            this.appAuditConfig = appAuditConfig;
            this.auditService = auditService;
            this.authorityService = authorityService;
            this.reportsService = reportsService;
        }

        /// <summary>
        /// Returns a device with the given ID. If the device cannot be found, throws <see cref="ApiException"/> exception.
        /// </summary>
        /// <param name="id">A <see cref="Device"/> ID.</param>
        /// <returns>An <see cref="Device"/> object.</returns>
        public async Task<Device> GetAsync(Guid id)
        {
            // A null result from the repository is turned into an UnknownDevice error, so callers
            // never receive null.
            var device = await deviceRepository.GetAsync(id) ??
                throw new ApiException(ErrorCodes.UnknownDevice, $"Device not found: {id}");
            return device;
        }

        /// <summary>
        /// Return a report file with the given parameters as query string
        /// </summary>
        /// <param name="searchParams">Search params</param>
        /// <returns></returns>
        public async Task<string> ExportDevicesReportAsync(DeviceSearchParams searchParams)
        {
            // The repository applies the search filters, and the reports service turns the
            // resulting list into the export string returned here.
            var list = await deviceRepository.SelectByParamsAsync(searchParams);
            return await reportsService.ExportDevicesReportAsync(list);
        }

        /// <summary>
        /// Enroll a device
        /// </summary>
        /// <param name="registrationAuthority">Device RA</param>
        /// <param name="request">Enroll a device request with data from this device</param>
        /// <param name="user">Device user</param>
        /// <returns><see cref="DeviceEnrollResponse"/></returns>
        /// <exception cref="ApiException"></exception>
        public async Task<DeviceEnrollResponse> EnrollAsync(RegistrationAuthority registrationAuthority, DeviceEnrollRequest request, User user)
        {
            // Important: RA Agent must be active and the same as used in the login (or fail), to assure the identity

            var registrationAgent = await registrationAgentRepository.SelectRequiredActiveByUserAndSubscriptionAsync(user.Id, registrationAuthority.Id);

            // Parse CSR
            var csr = Csr.Decode(request.Csr);
            // This thumbprint of the encoded CSR is the duplicate-detection key, the blob name for
            // the stored CSR, and the value the device later passes to CompleteEnrollmentAsync.
            var csrThumbprint = Util.ComputeThumbprint(csr.EncodedValue);

            // A second enrollment with identical CSR bytes is rejected here, before the CSR blob
            // or a device row is written.
            var existingDevice = await dbContext.Devices.AnyAsync(rad => rad.CsrThumbprint == csrThumbprint);
            if (existingDevice)
            {
                throw new ApiException(ErrorCodes.DuplicatedDevice, "This device has already enrolled with the same parameters");
            }

            // Save CSR in the storage
            await blobStorage.PutAsync(BlobStorageFolders.DeviceCsrs, csrThumbprint, csr.EncodedValue);

            // Create and persist device
            var device = new Device
            {
                Id = combProvider.Create(),
                RegistrationAgentId = registrationAgent.Id,
                RegistrationAuthorityId = registrationAuthority.Id,
                Alias = request.Alias,
                CsrThumbprint = csrThumbprint,
                ServicePlaceId = registrationAgent.ServicePlaceId,
                IpAddress = httpContextAccessor.HttpContext!.Connection.RemoteIpAddress!.ToString(),
                UserAgent = requestContext.GetRequiredUserAgentHeader().Crop(500), // Yes, the User-Agent header includes the device information
                Status = DeviceStatus.Pending,
                CreationDate = timeProvider.Now,
                UpdateDate = timeProvider.Now,
            };

            // Location is stored only when latitude, longitude and accuracy are all present; a
            // partial set is ignored entirely.
            if (request.Latitude.HasValue && request.Longitude.HasValue && request.Accuracy.HasValue)
            {
                device.Latitude = request.Latitude.Value;
                device.Longitude = request.Longitude.Value;
                device.Accuracy = request.Accuracy.Value;
            }

            // The device and its DeviceRegistered event are persisted together by the single
            // SaveChangesAsync below.
            dbContext.Devices.Add(device);
            entitiesRepository.AddEvent(user, EventTypes.DeviceRegistered, device);

            await dbContext.SaveChangesAsync();

            // The device keeps this thumbprint to poll CompleteEnrollmentAsync until an approver
            // acts on the device.
            return new DeviceEnrollResponse { CsrThumbprint = csrThumbprint };
        }

        /// <summary>
        /// Complete device enrollment after certificate is issued.
        /// </summary>
        /// <param name="csrThumbprint">CSR hash</param>
        /// <returns><see cref="DeviceCompleteEnrollmentResponse"/></returns>
        /// <exception cref="ApiException"></exception>
        public async Task<DeviceCompleteEnrollmentResponse> CompleteEnrollmentAsync(string csrThumbprint)
        {
            // Looks the device up by the thumbprint returned from EnrollAsync.
            var device = await deviceRepository.SelectByCsrThumbprintAsync(csrThumbprint);

            var response = new DeviceCompleteEnrollmentResponse();
            // Pending, Suspended, Disabled and Rejected each map to a failure code with no
            // certificate; a status not listed here leaves the response with neither a failure nor
            // certificate content.
            switch (device.Status)
            {
                case DeviceStatus.Pending:
                    response.Failure = DeviceCompleteEnrollmentFailures.DeviceIsNotApproved;
                    break;

                case DeviceStatus.Suspended:
                    response.Failure = DeviceCompleteEnrollmentFailures.DeviceIsSuspended;
                    break;

                case DeviceStatus.Disabled:
                    response.Failure = DeviceCompleteEnrollmentFailures.DeviceIsDisabled;
                    break;

                case DeviceStatus.Rejected:
                    response.Failure = DeviceCompleteEnrollmentFailures.DeviceIsRejected;
                    break;

                case DeviceStatus.Active:
                    // AmpliaCertificateId is assigned by the Approve action, which is also the
                    // step that sets the status to Active.
                    var certificate = await ampliaService.GetCertificateAsync(device.AmpliaCertificateId!.Value, true);

                    // The import date is overwritten on every call for an active device, so it
                    // reflects the last retrieval rather than the first.
                    device.CertificateImportDate = timeProvider.Now;
                    device.UpdateDate = timeProvider.Now;
                    entitiesRepository.AddEvent(requestContext.Agent!, EventTypes.DeviceCertificateGenerated, device);

                    await dbContext.SaveChangesAsync();

                    response.CertificateContent = certificate.Content;
                    break;
            }

            return response;
        }

        /// <summary>
        /// Starts the device authentication flow.
        /// </summary>
        /// <returns>A <see cref="DeviceStartAuthenticationResponse"/> instance.</returns>
        public DeviceStartAuthenticationResponse StartAuthentication()
        {
            // The 16-byte random nonce is the challenge; only its hash is sent in the clear, while
            // the raw bytes travel inside the protected state.
            var nonce = new byte[16];
            randomNumberGenerator.Value.GetBytes(nonce);
            var hash = NonceSignatureDigestAlg.ComputeHash(nonce);

            // The server keeps no record of the challenge; the state is serialized and protected,
            // and the client must send it back unchanged to CompleteAuthenticationAsync.
            var state = new DeviceAuthenticationState
            {
                Nonce = nonce,
                ExpiresOn = timeProvider.Now + appGeneralConfig.Value.DeviceAuthenticationTimeout
            };

            // The device signs ToSignHash; the algorithm OID tells it that the value is the hash
            // of the nonce computed with NonceSignatureDigestAlg.
            return new DeviceStartAuthenticationResponse
            {
                State = dataProtectionProvider.CreateProtector(DataProtectionPurposes.DeviceAuthenticationStateProtection).Protect(state.Serialize()),
                ToSignHash = new DigestAlgorithmAndValueModel
                {
                    Algorithm = NonceSignatureDigestAlg.Oid,
                    Value = hash
                }
            };
        }

        /// <summary>
        /// Completes the authentication flow <see cref="DeviceCompleteAuthenticationRequest"/>, after device signs the
        /// nonce generated by <see cref="StartAuthentication"/> method.
        /// </summary>
        /// <param name="request">A <see cref="DeviceCompleteAuthenticationRequest"/> instance.</param>
        /// <returns>A <see cref="DeviceCompleteAuthenticationResponse"/> instance.</returns>
        /// <exception cref="ApiException">
        /// Exception is thrown in the cases:
        ///  - request has no subscription;
        ///  - <see cref="DeviceCompleteAuthenticationRequest.State"/> has expired.
        /// </exception>
        public async Task<DeviceCompleteAuthenticationResponse> CompleteAuthenticationAsync(DeviceCompleteAuthenticationRequest request)
        {
            // Fails before any work unless a normal subscription is specified; its ID is compared
            // with the device's authority further down.
            requestContext.EnsureNormalSubscriptionSpecified();

            // The state is unprotected with the same purpose string used in StartAuthentication; a
            // state protected under any other purpose does not unprotect here.
            var state = DeviceAuthenticationState.Deserialize(dataProtectionProvider.CreateProtector(DataProtectionPurposes.DeviceAuthenticationStateProtection).UnprotectExternal(request.State));

            var response = new DeviceCompleteAuthenticationResponse();

            // Check if state is expired
            if (timeProvider.Now > state.ExpiresOn)
            {
                response.Failure = DeviceAuthenticationFailures.ExpiredState;
                return response;
            }

            // Decode certificate
            PKCertificate deviceCert = EngineUtil.DecodeExternalCertificate<ErrorCodes>(request.Certificate);

            // Verify nonce
            if (!deviceCert.GetSignatureCsp(NonceSignatureDigestAlg).VerifyData(state.Nonce, request.Signature))
            {
                throw new ApiException(ErrorCodes.AuthenticationFailed, "The given signature does not match the hash to be signed");
            }

            // Check if certificate is valid now
            if (timeProvider.Now < deviceCert.ValidityStart || deviceCert.ValidityEnd < timeProvider.Now)
            {
                response.Failure = DeviceAuthenticationFailures.InvalidCertificate;
                return response;
            }

            // Get device by certificate thumbrint
            Device device = await deviceRepository.SelectByCertificateThumbprintAsync(Util.ComputeThumbprint(deviceCert.EncodedValue)) ??
                throw new ApiException(ErrorCodes.UnknownDevice, "Device not found");

            // Check if the device comes from the current user subscription
            if (device.RegistrationAuthorityId != requestContext.RequestSubscription!.Value.NormalSubscriptionId!)
            {
                throw new ApiException(ErrorCodes.InvalidSubscription, "Subscription is different of expected");
            }

            // Check if device is ok
            switch (device.Status)
            {
                case DeviceStatus.Disabled:
                    response.Failure = DeviceAuthenticationFailures.DeviceIsDisabled;
                    return response;

                case DeviceStatus.Suspended:
                    response.Failure = DeviceAuthenticationFailures.DeviceSuspended;
                    return response;
            }

            // A device cannot authenticate while its registration agent is not allowed to.
            if (!device.RegistrationAgent.CanAuthenticate)
            {
                response.Failure = DeviceAuthenticationFailures.AgentBlocked;
                return response;
            }

            // Tracks changes to tracked entities (audit organization ID, audit date), so that each
            // early return below still persists them before responding.
            var isPendingSave = false;
            // Audit rules apply only when auditing is enabled globally and either the registration
            // authority or its certification authority requires device audits.
            if (auditConfig.Value.IsEnabled())
            {
                if (device.RegistrationAuthority.DeviceAuditEnabled || device.RegistrationAuthority.CertificationAuthority.DeviceAuditEnabled)
                {
                    // The audit organization is created lazily, the first time one of the
                    // authority's devices authenticates with audit enabled.
                    if (!device.RegistrationAuthority.AuditOrganizationId.HasValue)
                    {
                        var organization = await authorityService.GetOrCreateAuditOrganizationAsync(device.RegistrationAuthority);

                        device.RegistrationAuthority.AuditOrganizationId = organization.Id;
                        device.RegistrationAuthority.UpdateDate = timeProvider.Now;
                        isPendingSave = true;
                    }

                    // If the stored audit date is stale, the audit service is asked for a fresher
                    // scan before the device is refused.
                    if (isAuditDue(device))
                    {
                        var workstation = await auditService.SearchWorkstationByThumbprint(device.CertificateThumbprint);
                        if (workstation == null)
                        {
                            response.Failure = DeviceAuthenticationFailures.MissingAudit;

                            if (isPendingSave)
                            {
                                await dbContext.SaveChangesAsync();
                            }
                            return response;
                        }

                        // The stored audit date only moves forward; an older DateLastScanned from
                        // the workstation leaves it unchanged.
                        if (!device.AuditDate.HasValue || device.AuditDate.Value < workstation.DateLastScanned)
                        {
                            device.AuditDate = workstation.DateLastScanned;
                            isPendingSave = true;
                        }

                        // Re-evaluated with the possibly updated date; if the latest scan is still
                        // before this month, the device must be audited again before it can
                        // authenticate.
                        if (isAuditDue(device))
                        {
                            response.Failure = DeviceAuthenticationFailures.AuditDateNotUpdated;
                            if (isPendingSave)
                            {
                                await dbContext.SaveChangesAsync();
                            }
                            return response;
                        }
                    }
                }
            }

            // The nonce is stored as hex so used nonces can be looked up by string value.
            string nonceHex = EngineUtil.ConvertToHexString(state.Nonce);

            var existingNonce = await dbContext.UsedNonces.AnyAsync(un => un.Value == nonceHex);

            // Check if nonce is already used or if the state is expired
            if (existingNonce || timeProvider.Now > state.ExpiresOn)
            {
                response.Failure = DeviceAuthenticationFailures.ExpiredState;
                if (isPendingSave)
                {
                    await dbContext.SaveChangesAsync();
                }
                return response;
            }

            // Save used nonce
            dbContext.UsedNonces.Add(new UsedNonce
            {
                Value = nonceHex,
                KeepUntil = state.ExpiresOn
            });

            // The used nonce, the authentication event and any pending audit changes are all saved
            // together here.
            entitiesRepository.AddEvent(requestContext.Agent!, EventTypes.DeviceAuthentication, device, null, new EventData { DeviceId = device.Id });
            await dbContext.SaveChangesAsync();

            // Create device token and returns
            var authenticatedToken = new DeviceToken
            {
                DeviceId = device.Id,
                ExpiresOn = timeProvider.Now + appGeneralConfig.Value.DeviceTokenExpiration
            };
            // Uses a different protection purpose from the state, so a state string cannot be
            // presented as a device token or the other way round.
            response.DeviceToken = dataProtectionProvider.CreateProtector(DataProtectionPurposes.DeviceAuthenticationTokenProtection).Protect(authenticatedToken.Serialize());

            return response;
        }

        /// <summary>
        /// Creates an action with the given parameters.
        /// </summary>
        /// <param name="device">A <see cref="Device"/> that will be the target of the action.</param>
        /// <param name="request">A <see cref="DeviceActionRequest"/> instance.</param>
        /// <param name="user">The <see cref="User"/> that is performing the action.</param>
        /// <returns>A task to await the completion of this method.</returns>
        public async Task CreateActionAsync(Device device, DeviceActionRequest request, User user)
        {
            // Status, allowed-transition and self-operation checks run before anything is changed.
            ensureCanPerformAction(device, request.Type, user);

            // Every action except Approve must give a reason, which is stored with the event
            // below.
            if (string.IsNullOrEmpty(request.Reason) && request.Type != DeviceActionTypes.Approve)
            {
                throw new ApiException(ErrorCodes.ReasonIsRequired, "Reason is required");
            }

            // Reject, Disable, Suspend and Reactivate only change the status; Approve also issues
            // the certificate; any other action type throws.
            switch (request.Type)
            {
                case DeviceActionTypes.Reject:
                    device.Status = DeviceStatus.Rejected;
                    break;

                case DeviceActionTypes.Disable:
                    device.Status = DeviceStatus.Disabled;
                    break;

                case DeviceActionTypes.Suspend:
                    device.Status = DeviceStatus.Suspended;
                    break;

                case DeviceActionTypes.Reactivate:
                    device.Status = DeviceStatus.Active;
                    break;

                // Approve reads back the CSR stored at enrollment, creates an Amplia order with
                // the CA and template from configuration, and issues the certificate from that
                // CSR.
                case DeviceActionTypes.Approve:
                    // Ensure device RA
                    var registrationAuthority = device.RegistrationAuthority;

                    // Get CSR
                    var csrBytes = await blobStorage.GetAsync(BlobStorageFolders.DeviceCsrs, device.CsrThumbprint);

                    // Create order
                    var createOrderRequest = new CreateOrderRequest2<CustomCertificateParameters>
                    {
                        Kind = CertificateKinds.Ae1,
                        CAId = deviceCertificatesConfig.Value.CAId,
                        TemplateId = deviceCertificatesConfig.Value.TemplateId
                    };
                    // The localized common-name prefix is resolved inside a scope created from the
                    // configured default culture.
                    using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
                    {
                        createOrderRequest.Parameters = new CustomCertificateParameters
                        {
                            SubjectName = new NameModel
                            {
                                CommonName = $"{localizer["DeviceCommonNamePrefix"]} '{device.Alias}'",
                                Organization = registrationAuthority.Id.ToString() // RA ID is set here, so in the future we can generate from the certificate RA level and OU for the user
                            }
                        };
                    }

                    // Create an order with Amplia
                    var order = await ampliaService.CreateOrderAsync(createOrderRequest);

                    // Issue the device's certificate
                    var certificate = await ampliaService.IssueCertificateAsync(order.Id, Convert.ToBase64String(csrBytes));

                    // The certificate ID is what CompleteEnrollmentAsync later uses to fetch the
                    // certificate, and the thumbprint is what CompleteAuthenticationAsync uses to
                    // find the device.
                    device.AmpliaCertificateId = certificate.Id;
                    device.CertificateThumbprint = Util.ComputeThumbprint(certificate.Content);
                    device.Status = DeviceStatus.Active;
                    break;

                default:
                    throw new ApiException(ErrorCodes.InvalidDeviceStatusTransition, $"Invalid subscription status {device.Status}");
            }

            // The event type is derived from the action type, and the reason (possibly empty for
            // Approve) is recorded with it; UpdateDate is set for every accepted action.
            entitiesRepository.AddEvent(user, request.Type.GetEventType(), device, request.Reason);
            device.UpdateDate = timeProvider.Now;
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Ensures a device can perform a certain action based on its current status.
        /// </summary>
        /// <param name="device">A device to test.</param>
        /// <param name="action">An action</param>
        /// <param name="user">The <see cref="User"/> that is performing the action.</param>
        /// <exception cref="ApiException">Cannot perform the given action</exception>
        /// <exception cref="ApiException">Cannot perform actions upon self</exception>
        private void ensureCanPerformAction(Device device, DeviceActionTypes action, User user)
        {
            // Checked in order: the device must be updatable at all, the action must be allowed
            // from its current status, and then the self-operation rule applies.
            if (!device.CanUpdate)
            {
                throw new ApiException(ErrorCodes.CannotUpdateDevice, $"Unable to update device ({device.Id}) with status {device.Status}");
            }

            if (!device.CanPerformAction(action))
            {
                throw new ApiException(ErrorCodes.InvalidDeviceStatusTransition, $"Cannot {action} device ({device.Id}) with status {device.Status}");
            }

            // When DenySelfOperations is on, a user cannot act on a device enrolled through their
            // own registration agent.
            if (appGeneralConfig.Value.DenySelfOperations && device.RegistrationAgent.UserId == user.Id)
            {
                throw new ApiException(ErrorCodes.UnauthorizedSelfOperation, "Operation denied (cannot act upon your own device)");
            }
        }

        /// <summary>
        /// Gets a device based on the device token header of the request.
        /// </summary>
        /// <param name="context">The current <see cref="HttpContext"/></param>
        /// <returns>A <see cref="Device"/></returns>
        /// <exception cref="ApiException">Token, device or its subscription is invalid</exception>
        /// <exception cref="ApiException">Token has expired</exception>
        /// <exception cref="ApiException">Device is suspended or disabled</exception>
        public async Task<Device?> GetDeviceByTokenAsync(HttpContext context)
        {
            string deviceToken;
            // A missing or empty Device-Token header yields null rather than an error; an invalid,
            // expired or inactive token throws instead.
            if (!context.Request.Headers.TryGetValue("Device-Token", out StringValues stringValues) || !stringValues.Any())
            {
                return null;
            }

            deviceToken = stringValues.First();

            // Uses the same purpose as the token created in CompleteAuthenticationAsync; a value
            // that cannot be unprotected is reported as InvalidDeviceToken.
            var unprotected = dataProtectionProvider.CreateProtector(DataProtectionPurposes.DeviceAuthenticationTokenProtection).UnprotectExternal(deviceToken, ErrorCodes.InvalidDeviceToken, "Invalid device token");
            var token = DeviceToken.Deserialize(unprotected);

            // The token's expiry is its creation time plus DeviceTokenExpiration.
            if (token.ExpiresOn < timeProvider.Now)
            {
                throw new ApiException(ErrorCodes.DeviceTokenExpired, "Device token is expired");
            }

            var device = await deviceRepository.GetRequiredAsync(token.DeviceId);

            // Only Active devices are accepted, so Pending and Rejected devices are refused here
            // as well as Suspended and Disabled ones.
            if (device.Status != DeviceStatus.Active)
            {
                throw new ApiException(ErrorCodes.CannotAccessDevice, "Device access is disabled or suspended");
            }

            return device;
        }

        /// <summary>
        /// Returns a <see cref="CurrentDeviceModel"/> representing the device bearing the token of the given <paramref name="context"/>
        /// </summary>
        /// <returns></returns>
        public async Task<CurrentDeviceModel> GetCurrentAsync(HttpContext context)
        {
            // GetDeviceByTokenAsync returns null when the header is absent, and that value is
            // passed on as is.
            var device = await GetDeviceByTokenAsync(context);
            return mc.ToCurrentDevice(device!);
        }

        /// <summary>
        /// Refreshes the stored audit date from the audit service for the device holding the token,
        /// and returns null when the audit service has no workstation for its certificate
        /// thumbprint.
        /// </summary>
        public async Task<CurrentDeviceModel?> RefreshCurrentAuditAsync(HttpContext context)
        {
            var device = await GetDeviceByTokenAsync(context);

            var workstation = await auditService.SearchWorkstationByThumbprint(device!.CertificateThumbprint);
            if (workstation == null)
            {
                return null;
            }

            // Unlike the authentication flow, this overwrites the audit date with the
            // workstation's last scan even if that scan is older.
            device.AuditDate = workstation.DateLastScanned;
            device.UpdateDate = timeProvider.Now;
            entitiesRepository.AddEvent(requestContext.Agent!, EventTypes.DeviceAuditUpdate, device);

            await dbContext.SaveChangesAsync();
            return mc.ToCurrentDevice(device);
        }

        /// <summary>
        /// Return report from the Audit module available to the given device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        /// <exception cref="ApiException"></exception>
        public async Task<DeviceAuditReportResponse> GetAuditReportAsync(Device device)
        {
            // The device's certificate thumbprint is the key used to look up scans in the audit
            // service.
            var lastScan = await auditService.SearchLastScanByThumbprint(device.CertificateThumbprint);
            if (lastScan == null)
            {
                throw new ApiException(ErrorCodes.AuditDeviceWorkstationNotFound, $"No audit scan found for device ({device.Id})");
            }

            return new DeviceAuditReportResponse
            {
                ExportUrl = lastScan.ExportUrl
            };
        }

        /// <summary>
        /// Returns the registration agent of the token's device after checking that the request
        /// targets that device's subscription.
        /// </summary>
        public async Task<RegistrationAgent> GetRegistrationAgentByDeviceTokenAsync(HttpContext context)
        {
            var device = await GetDeviceByTokenAsync(context);
            // The device's registration authority ID is turned into a subscription specifier and
            // compared with the subscription of the request.
            if (requestContext.RequestSubscription != SubscriptionSpecifier.FromDbSubscriptionId(device!.RegistrationAuthorityId))
            {
                throw new ApiException(ErrorCodes.InvalidSubscription, "Request subscription does not match device subscription");
            }

            return device.RegistrationAgent;
        }

        /// <summary>
        /// An audit is due when the device has no audit date or its last audit is before the first
        /// day of the current month. For example, with the current time on the 15th, the cutoff is
        /// midnight of the 1st in the current offset: an audit on the 28th of the previous month is
        /// due, one on the 2nd is not.
        /// </summary>
        private bool isAuditDue(Device device)
        {
            if (!device.AuditDate.HasValue)
            {
                return true;
            }

            var dueDate = timeProvider.Now;
            var auditDate = device.AuditDate.Value;

            // If its before the first date of the current month
            var firstDayOfCurrentMonth = new DateTimeOffset(dueDate.Year, dueDate.Month, 1, 0, 0, 0, dueDate.Offset);
            return auditDate < firstDayOfCurrentMonth;
        }
    }
}
