/*
 * Handles registration agent biometrics: enrolling the agent's own selfie, starting a
 * verification, and completing it. Enroll and start identify the agent from the device token in
 * the HTTP context. Complete identifies it from a session recovered from the request's State. It
 * carries no RequirePermission attribute and does not read a device token.
 */
using Melsano.AmpliaRegNg.Api.NorletraBioServices;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.NorletraBioServices;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/biometrics-authentication")]
public class BiometricsAuthenticationController(
    BusinessService businessService,
    NorletraBioService norletraBioService,
    ApiSessionProvider apiSessionProvider,
    RegistrationAgentRepository registrationAgentRepository,
    RegistrationAgentService registrationAgentService,
    DeviceService deviceService) : BusinessController(businessService)
{
    private readonly NorletraBioService norletraBioService = norletraBioService;
    private readonly ApiSessionProvider apiSessionProvider = apiSessionProvider;
    private readonly RegistrationAgentRepository registrationAgentRepository = registrationAgentRepository;
    private readonly RegistrationAgentService registrationAgentService = registrationAgentService;
    private readonly DeviceService deviceService = deviceService;

    [RequirePermission(Api.Permissions.EnrollOwnSelfie)]
    [HttpPost("enroll")]
    public async Task Enroll(EnrollRegistrationAgentRequest request)
    {
        // The enrolled agent is the one bound to the calling device's token, not one named in the
        // request.
        RegistrationAgent registrationAgent = await deviceService.GetRegistrationAgentByDeviceTokenAsync(HttpContext);

        await registrationAgentService.EnrollRegistrationAgentAsync(registrationAgent, request);
    }

    [RequirePermission(Api.Permissions.PerformHolderVerification)]
    [HttpPost("start")]
    public async Task<NorletraBioServiceStartVerifyResponse> StartVerify()
    {
        RegistrationAgent registrationAgent = await deviceService.GetRegistrationAgentByDeviceTokenAsync(HttpContext);

        // StartVerify itself is synchronous; only the agent lookup before it is awaited.
        return norletraBioService.StartVerify(registrationAgent);
    }

    [HttpPost("complete")]
    public async Task<NorletraBioServiceCompleteVerifyResponse> CompleteVerify(NorletraBioServiceCompleteVerifyRequest request)
    {
        // ValidateAndGetNorletraBioServiceStartVerifySession turns the State string back into a
        // start-verify session. The registration agent ID stored in that session selects the
        // agent.
        NorletraBioServiceStartVerifySession session = apiSessionProvider
            .ValidateAndGetNorletraBioServiceStartVerifySession(request.State);

        RegistrationAgent registrationAgent = await registrationAgentRepository.SelectByIdAsync(session.RegistrationAgentId);

        // The session, the freshly loaded agent and the request all go to CompleteVerifyAsync
        // together.
        return await norletraBioService.CompleteVerifyAsync(session, registrationAgent, request);
    }
}
