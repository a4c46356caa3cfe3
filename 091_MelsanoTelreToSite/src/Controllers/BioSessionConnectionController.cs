using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Connections;
using Melsano.TelreTo.Site.ClientAppApi.Geolocation;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// All endpoints allow anonymous callers; those marked RequireBioApiSession take their session from
/// requestContext.BioApiSession rather than from the request body.
/// </summary>
[RequireBioSessionsEnabled]
[Route("api/bio/sessions/connection")]
[ApiController]
public class BioSessionConnectionController(
	ILogger<BioSessionConnectionController> logger,
	BioService bioService,
	RequestContext requestContext,
	BioVideoIdentificationService videoIdentificationService,
	IServiceProvider serviceProvider,
	IUploadService uploadService
) : ControllerBase
{
	/// <summary>
	/// Initializes a new session connection, to be used by the scanning app.
	/// </summary>
	[HttpPost("initialization")]
	[AllowAnonymous]
	public async Task<BioSessionConnectionInitializationResponse> StartConnection(BioSessionConnectionInitializationRequest request)
	{
		return await bioService.StartConnectionAsync(request);
	}

	/// <summary>
	/// Handles a request to relay browser geolocation back to the main site, if geolocation is enabled for the session.
	/// </summary>
	[HttpPost("geolocation")]
	[AllowAnonymous]
	[RequireBioApiSession]
	public async Task PostGeolocation(GeolocationCaptureRequest request)
	{
		await bioService.PostBioSessionGeolocationAsync(requestContext.BioApiSession, request);
	}

	/// <summary>
	/// Generates a QR Code with the target URL for the mobile app to connect.
	/// </summary>
	/// <param name="t">The connection token.</param>
	/// <param name="l">The QR Code size (in pixels).</param>
	[HttpGet("qrcode")]
	[AllowAnonymous]
	public async Task<IActionResult> GenerateQrCode(
		[FromQuery] string t,
		[FromQuery] int? l = null)
	{
		var qrCode = await bioService.GetAuxiliaryConnectionQrCodeAsync(t, l);
		return File(qrCode.Content, qrCode.ContentType);
	}

	/// <summary>
	/// Returns the status of the session.
	/// </summary>
	[HttpPost("aux")]
	[AllowAnonymous]
	[RequireBioApiSession]
	public async Task<BioSessionConnectionStateModel> GetAuxiliaryConnectionSession()
	{
		return new BioSessionConnectionStateModel
		{
			State = await bioService.GetAuxiliaryConnectionSessionAsync(requestContext.BioApiSession)
		};
	}
	
	/// <summary>
	/// Returns the status of the session.
	/// </summary>
	[HttpPost("status")]
	[AllowAnonymous]
	[RequireBioApiSession]
	public async Task<BioSessionConnectionStatusModel> GetConnectionStatus()
	{
		return await bioService.HandleConnectionStatusRequestAsync(requestContext.BioApiSession);
	}

	/// <summary>
	/// Logs a message. Intended to be used by the scanning app.
	/// </summary>
	[HttpPost("logging")]
	[AllowAnonymous]
	[RequireBioApiSession]
	public void Log(BioSessionConnectionLogRequest request)
	{
		// The log level comes from the reported event.
		logger.Log(
			request.Event.GetLogLevel(),
			"BioSessionConnectionLog: session {BioSessionId}, connection {ConnectionId}. {BioSessionConnectionLogEvent}: '{BioSessionConnectionLogDetails}'",
            requestContext.BioApiSession.SessionId,
			requestContext.BioApiSession.ConnectionId,
			request.Event,
			TruncateDetails(request.Details)
		);
	}

	// phone-reported strings (device features, biometric prompt reason, etc.) could be
	// arbitrarily large on a hostile/broken client; cap what we copy into the shared
	// structured log.
	private const int MaxDetailsLength = 32 * 1024;

	public static string TruncateDetails(string details)
	{
		// details is an optional JSON field that may legitimately be absent (null); treat it as
		// empty so a bare log event doesn't NRE into an unhandled 500.
		details ??= "";
		// Example: 40,000 chars keep the first 32,768 and gain "…[truncated, 40000 chars]";
		// exactly 32,768 chars are returned whole.
		return details.Length <= MaxDetailsLength ? details : details[..MaxDetailsLength] + $"…[truncated, {details.Length} chars]";
	}

	/// <summary>
	/// Finishes the connection and prepares a response to the connected mobile application.
	/// </summary>
	[HttpPost("ending")]
	[AllowAnonymous]
	[RequireBioApiSession]
	public async Task<BioSessionConnectionStatusModel> ConnectionFinish(BioSessionConnectionFinishRequest request)
	{
		var apiSession = requestContext.BioApiSession;
		var session = await bioService.GetRequiredBioSessionAsync(apiSession.SessionId);

		// Only a sent abort reason is recorded, and it is recorded before the session is finished;
		// with no reason the session just finishes.
		if (request.AbortReason != null)
			await bioService.HandleSessionAbortRequestAsync(session, request.AbortReason.Value);

		await serviceProvider
			.GetSpecializedBioSessionService(session.Type, false)
			.FinishSessionAsync(session, true);

		return await bioService.HandleFinishedConnectionAsync(session, apiSession);
	}

	
	/// <summary>
	/// Uploads a video file from connection session
	/// </summary>
	[HttpPost("video-identification/upload")]
	[DisableFormValueModelBinding]
	[AllowAnonymous]
	[RequireBioApiSession]
	public async Task<IActionResult> UploadVideo(
		bool isQualityCheck,
		string ticket = null)
	{
		var session = await bioService.GetRequiredBioSessionAsync<VideoIdentificationSession>(
			requestContext.BioApiSession.SessionId);

		// Checked before the body is read, so a session that may not upload is refused without
		// receiving the video.
		videoIdentificationService.EnsureCanUploadVideo(session);
		
		// Form binding is disabled on this action so the raw request body is still unread when the
		// upload service gets it.
		var model = await uploadService.UploadAsync(Request, ticket, null);

		// A null model skips the video handling and is returned as is.
		if (model is not null)
		{
			await videoIdentificationService.HandleVideoFileAsync(session, model, isQualityCheck);

			// Cleared only after HandleVideoFileAsync has used the model, so the storage location
			// and name are not sent back to the app.
			model.Location = null;
			model.Name = null;
		}
		
		return Ok(model);
	}

	[HttpPost("video-identification/upload/segmented-upload-ticket")]
	[AllowAnonymous]
	[RequireBioApiSession]
	public async Task<IActionResult> StartVideoUpload()
	{
		var session = await bioService.GetRequiredBioSessionAsync<VideoIdentificationSession>(
			requestContext.BioApiSession.SessionId);

		// Same check as the upload itself, so no segmented-upload ticket is issued to a session
		// that could not use it.
		videoIdentificationService.EnsureCanUploadVideo(session);

		var uploadTicket = await uploadService.StartSegmentedUploadAsync();
		return new JsonResult(uploadTicket);
	}
}
