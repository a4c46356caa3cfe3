/*
 * Serves the recorded video of a video-identification bio session through two actions, under the
 * RequireBioSessionsEnabled filter. Both load the session through BioService, typed as
 * VideoIdentificationSession. GetPlayback checks the download-files permission against that
 * session and returns a playback model. GetPlaybackStream relies on AuthorizeByAccessTicket and
 * returns the recording itself.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.VideoIdentifications;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers;

[Route("api/bio/video-identifications")]
[ApiController]
[RequireBioSessionsEnabled]
public class VideoIdentificationsController(
    BioService bioService,
    BioVideoIdentificationService videoIdentificationService,
    IAuthorizationService authorizationService) : ControllerBase {
    [HttpGetAttribute("{id}/playback")]
    public async Task<VideoIdentificationPlaybackModel>
        GetPlayback(Guid id) {
        VideoIdentificationSession session = await bioService.GetRequiredBioSessionAsync<VideoIdentificationSession>(id);
        // The permission is evaluated against the loaded session, so this check can only run after
        // the lookup.
        await authorizationService.RequirePermissionAsync(User, session, Permissions.Permission_Bio_DownloadFiles);
        return await videoIdentificationService.GetPlaybackAsync(session);
    }

    [HttpGetAttribute("{id}/playback-stream")]
    [AuthorizeByAccessTicket]
    public async Task<ActionResult> GetPlaybackStream(Guid id) {
        // No permission call is made here; access rests on the access-ticket attribute.
        VideoIdentificationSession session = await bioService.GetRequiredBioSessionAsync<VideoIdentificationSession>(id);
        Stream stream = await videoIdentificationService.GetPlaybackStreamAsync(session);
        // Passing true enables range processing, so players can seek through HTTP Range requests
        // instead of downloading the whole video.
        return File(stream, session.RecordedVideoContentType, true);
    }
}
