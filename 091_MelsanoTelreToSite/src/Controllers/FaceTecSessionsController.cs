/*
 * Handles the FaceTec session API for the bio session named by the request's bio API session.
 * Every action first calls prepareContextAsync, which loads the bio session, the subscription and
 * the specialized service for the session type onto the shared FaceTecSessionRequestProcessor. The
 * action then either passes a client SDK request through the processor or asks it for the next
 * liveness, ID-scan or startup action. Access is anonymous but guarded by the bio-sessions-enabled
 * and bio API session filters.
 */
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api;
using Melsano.FaceTec.Client;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace Melsano.TelreTo.Site.Controllers;

[Route("/api/bio/facetec")]
[ApiController]
[RequireBioSessionsEnabled]
[AllowAnonymous]
[RequireBioApiSession]
public class FaceTecSessionsController : ControllerBase
{
	private IOptions<FaceTecOptions> options;

	private BioService bioService;

	private FaceTecSessionRequestProcessor faceTecSessionProcessor;

	private RequestContext requestContext;

	private IServiceProvider serviceProvider;

	public FaceTecSessionsController(IOptions<FaceTecOptions> options, BioService bioService, FaceTecSessionRequestProcessor faceTecSessionProcessor, RequestContext requestContext, IServiceProvider serviceProvider)
	{
		this.options = options;
		this.bioService = bioService;
		this.faceTecSessionProcessor = faceTecSessionProcessor;
		this.requestContext = requestContext;
		this.serviceProvider = serviceProvider;
	}

	/// <summary>
	/// SdkRequest must be set before ProcessSessionRequestAsync, and SdkResponse is read only after
	/// that call completes.
	/// </summary>
	[HttpPost]
	public async Task<FaceTecV10SessionResponse> ProcessRequest(FaceTecV10SessionRequest clientSdkRequest)
	{
		await prepareContextAsync();
		faceTecSessionProcessor.SdkRequest = clientSdkRequest;
		await faceTecSessionProcessor.ProcessSessionRequestAsync();
		return faceTecSessionProcessor.SdkResponse;
	}

	[HttpGet("next-liveness3d-action")]
	public async Task<FaceTecV10NextSdkActionResponse> GetNextLiveness3dSdkAction()
	{
		await prepareContextAsync();
		return await faceTecSessionProcessor.GetNextLivenessSdkActionAsync();
	}

	[HttpGet("next-id-scan-action")]
	public async Task<FaceTecV10NextSdkActionResponse> GetNextIdScanSdkAction()
	{
		await prepareContextAsync();
		return await faceTecSessionProcessor.GetNextIdScanSdkActionAsync();
	}

	[HttpGet("startup-action")]
	public async Task<FaceTecV10StartupActionResponse> GetStartupAction()
	{
		await prepareContextAsync();
		// The startup response copies the processor's action fields and adds the client
		// configuration.
		FaceTecV10NextSdkActionResponse startupActionAsync = await faceTecSessionProcessor.GetStartupActionAsync();
		return new FaceTecV10StartupActionResponse
		{
			NextAction = startupActionAsync.NextAction,
			LaunchInfoId = startupActionAsync.LaunchInfoId,
			SessionEnded = startupActionAsync.SessionEnded,
			Config = new FaceTecConfigModel
			{
				DeviceKeyIdentifier = options.Value.DeviceKeyIdentifier,
				AllowIframeUsage = (requestContext.BioApiSession.ConnectionType == Melsano.TelreTo.Api.BioSessionConnectionTypes.IFrame)
			}
		};
	}

	/// <summary>
	/// Resolves the service for the given session type through the GetSpecializedBioSessionService
	/// extension on the service provider.
	/// </summary>
	private ISpecializedBioSessionService getSpecializedBioSessionService(Melsano.TelreTo.Api.BioSessionTypes type)
	{
		return serviceProvider.GetSpecializedBioSessionService(type);
	}

	/// <summary>
	/// Order matters here: BioSession is loaded first because the specialized service is chosen
	/// from its Type. Each action must call this before using the processor.
	/// </summary>
	private async Task prepareContextAsync()
	{
		faceTecSessionProcessor.BioSession = await bioService.GetRequiredBioSessionAsync(requestContext.BioApiSession.SessionId);
		faceTecSessionProcessor.Subscription = await requestContext.GetSubscriptionAsync();
		faceTecSessionProcessor.SpecializedService = getSpecializedBioSessionService(faceTecSessionProcessor.BioSession.Type);
	}
}
