/*
 * Serves device endpoints under api/devices: listing and export for the web, enrollment and
 * authentication steps called by devices, and reads and actions on a single device. The controller
 * keeps no state of its own, and each action hands off to DeviceService or DeviceRepository.
 * Actions on one device load it by id and then check a permission against that device.
 * Device-facing actions instead rely on a RequirePermission attribute with subscription
 * enforcement turned off.
 */
using Melsano.AmpliaRegNg.Api.Devices;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Api;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Controllers
{
    [Route("api/devices")]
    [ApiController]
    public class DevicesController : ControllerBase
    {
        private readonly RequestContext requestContext;
        private readonly DeviceRepository deviceRepository;
        private readonly DeviceService deviceService;
        private readonly IAuthorizationService authorizationService;
        /// <summary>
        /// Used only by Get, to turn the loaded device into the DeviceModel it returns.
        /// </summary>
        private readonly ModelConverter mc;

        public DevicesController(
            RequestContext requestContext,
            DeviceRepository deviceRepository,
            DeviceService deviceService,
            IAuthorizationService authorizationService,
            ModelConverter mc
        )
        {
            this.requestContext = requestContext;
            this.deviceRepository = deviceRepository;
            this.deviceService = deviceService;
            this.authorizationService = authorizationService;
            this.mc = mc;
        }

        [HttpGet]
        public async Task<PaginatedSearchResponse<DeviceSummary>> List(
            [FromQuery] DeviceSearchParams searchParams
        )
        {
            // Uses the narrowest scope supplied, in the order ServicePlaceId, then
            // RegistrationAuthorityId, then CertificationAuthorityId; if a service place and an RA
            // are both given, only the service place is checked.
            var subscriptionKey = searchParams.ServicePlaceId ?? searchParams.RegistrationAuthorityId ?? searchParams.CertificationAuthorityId;
            await authorizationService.RequirePermissionAsync(
                User,
                new SubscriptionSpecifier(subscriptionKey),
                Permissions.ListDevices
            );
            return await deviceRepository.SelectPaginatedAsync(searchParams);
        }
        
        [HttpGet("csv-location")]
        public async Task<string> ExportDevicesReport(
            [FromQuery] DeviceSearchParams searchParams
        )
        {
            // Uses the same scope choice and the same ListDevices permission as List, so whoever
            // can list these devices can also export them; the service builds the returned string
            // from the same search parameters.
            var subscriptionKey = searchParams.ServicePlaceId ?? searchParams.RegistrationAuthorityId ?? searchParams.CertificationAuthorityId;
            await authorizationService.RequirePermissionAsync(
                User,
                new SubscriptionSpecifier(subscriptionKey),
                Permissions.ListDevices
            );
            return await deviceService.ExportDevicesReportAsync(searchParams);
        }

        /// <summary>
        /// Points an onboarding device to the current RA and returns the information needed to scan for that device.
        /// </summary>
        [HttpPost]
        [RequirePermission(Permissions.RequestOnboarding, enforceSubscription: false)]
        public async Task<DeviceEnrollResponse> Enroll(
            DeviceEnrollRequest request
        )
        {
            // The RA comes from the request context rather than the body, and the service receives
            // it together with the caller's user agent.
            var ra = await requestContext.GetRegistrationAuthorityFromRequestAsync();

            return await deviceService.EnrollAsync(ra, request, requestContext.GetUserAgent());
        }

        [HttpGet("{id}")]
        public async Task<DeviceModel> Get(Guid id)
        {
            // The device is loaded before authorization because the permission is checked against
            // the device itself rather than a subscription key.
            var device = await deviceService.GetAsync(id);

            await authorizationService.RequirePermissionAsync(User, device, Permissions.ListDevices);

            return mc.ToModel(device);
        }
        
        /// <summary>
        /// GOAC final do device
        /// </summary>
        [HttpPost("completion")]
        [RequirePermission(Permissions.RequestOnboarding, enforceSubscription: false)]
        public async Task<DeviceCompleteEnrollmentResponse> CompleteEnrollment(
            DeviceCompleteEnrollmentRequest request
        )
        {            
            // Only the CSR thumbprint is read from the request, and this action performs no
            // permission check beyond its attribute.
            return await deviceService.CompleteEnrollmentAsync(request.CsrThumbprint);
        }

        [HttpPost("authentication")]
        [RequirePermission(Permissions.RequestAuthentication, enforceSubscription: false)]
        public DeviceStartAuthenticationResponse StartAuthentication()
        {
            // Takes no input and runs synchronously; it is the start step that pairs with the
            // authentication/signature action below.
            return deviceService.StartAuthentication();
        }
        
        [HttpPost("authentication/signature")]
        [RequirePermission(Permissions.RequestAuthentication, enforceSubscription: false)]
        public async Task<DeviceCompleteAuthenticationResponse> CompleteAuthentication(
            DeviceCompleteAuthenticationRequest request
        )
        {
            return await deviceService.CompleteAuthenticationAsync(request);
        }
        
        /// <summary>
        /// Visualizar relatório de atualização do device (visão na web do AR)
        /// </summary>
        [HttpGet("{id}/audit-report")]
        public async Task<DeviceAuditReportResponse> GetAuditReport(Guid id)
        {
            var device = await deviceService.GetAsync(id);
            // Requires ListDevicesAudit, a separate permission from the ListDevices check used by
            // Get.
            await authorizationService.RequirePermissionAsync(User, device, Permissions.ListDevicesAudit);

            return await deviceService.GetAuditReportAsync(device);
        }

        /// <summary>
        /// Criar checkpoint pelo AR
        /// </summary>
        [HttpPost("{id}/action")]
        public async Task CreateAction(Guid id, DeviceActionRequest request)
        {
            var device = await deviceService.GetAsync(id);
            // Requires CreateDevicesCheckpoint on the loaded device before the service is called
            // with the request and the user agent.
            await authorizationService.RequirePermissionAsync(User, device, Permissions.CreateDevicesCheckpoint);

            await deviceService.CreateActionAsync(device, request, requestContext.GetUserAgent());
        }
        
        [HttpGet("me")]
        [RequirePermission(Permissions.RequestAuthentication, enforceSubscription: false)]
        public async Task<CurrentDeviceModel> GetCurrent()
        {
            // The whole HttpContext goes to the service, so it decides there which device is
            // current; this route takes no id.
            return await deviceService.GetCurrentAsync(HttpContext);
        }
        
        [HttpPost("me/audit-refresh")]
        [RequirePermission(Permissions.RequestAuthentication, enforceSubscription: false)]
        public async Task<CurrentDeviceModel> RefreshCurrentAudit()
        {
            // Follows the same HttpContext path as GetCurrent, but calls the refresh method and
            // returns the model it produces.
            return await deviceService.RefreshCurrentAuditAsync(HttpContext);
        }
    }
}
