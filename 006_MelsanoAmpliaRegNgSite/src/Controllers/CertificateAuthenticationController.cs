/*
 * Runs a two-step certificate sign-in for registration agents. Start needs the
 * certificate-authenticate permission: it passes the caller's certificate thumbprint claim and the
 * agent found from the device to RegistrationAgentService, which returns a start response.
 * Complete has ApiSessionProvider validate the request's State back into the start session,
 * reloads the agent by that session's id, and lets the service finish. Start must therefore run
 * before complete, and the client carries the State between the two calls.
 */
using System;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/certificate-authentication")]
public class CertificateAuthenticationController : BusinessController
{
    private readonly RegistrationAgentService registrationAgentService;
    private readonly ApiSessionProvider apiSessionProvider;
    private readonly RegistrationAgentRepository registrationAgentRepository;
    private readonly DeviceService deviceService;

    public CertificateAuthenticationController(
        BusinessService businessService,
        RegistrationAgentService registrationAgentService,
        ApiSessionProvider apiSessionProvider,
        RegistrationAgentRepository registrationAgentRepository,
        DeviceService deviceService
        ) : base(businessService)
    {
        this.registrationAgentService = registrationAgentService;
        this.apiSessionProvider = apiSessionProvider;
        this.registrationAgentRepository = registrationAgentRepository;
        this.deviceService = deviceService;
    }
        
    [RequirePermission(Permissions.CERTIFICATE_AUTHENTICATE)]
    [HttpPost("start")]
    public async Task<StartRegistrationAgentCertificateAuthenticationResponse> Start()
    {
        var certThumbClaim = User.GetCertificateThumbprintClaim();

        // The agent comes from the device token in the HTTP context; the certificate only supplies
        // the thumbprint claim.
        var userAgent = await this.deviceService.GetRegistrationAgentByDeviceTokenAsync(HttpContext);
        return await registrationAgentService.StartCertificateAuthenticationAsync(userAgent, certThumbClaim);
    }

    [HttpPost("complete")]
    public async Task<CompleteRegistrationAgentCertificateAuthenticationResponse> Complete(CompleteRegistrationAgentCertificateAuthenticationRequest request)
    {
        var session = apiSessionProvider.ValidateAndGetRegistrationAgentCertificateAuthenticationStartSession(request.State);
        // The agent is taken from the validated session rather than from the caller, so the agent
        // that finishes is the one recorded when start ran.
        var ra = await this.registrationAgentRepository.SelectByIdAsync(session.RegistrationAgentId);

        return await registrationAgentService.CompleteCertificateAuthenticationAsync(session, ra, request);
    }
}
