/*
 * Contract for the FaceTec operations the site calls: reading configuration, getting a session
 * token, and processing liveness scans and ID-only scans. Each of the session token and processing
 * calls takes FaceTecApiHeaders, and the processing calls also take their typed request.
 * GetConfigAsync is the only call that takes no arguments.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Enroll;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Classes.FaceTec.Configuration;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.SessionToken;

namespace Melsano.TelreTo.Site.Classes.FaceTec;

public interface IFaceTecClient
{
    Task<FaceTecConfigModel> GetConfigAsync();
    Task<FaceTecSessionTokenResponse> GetSessionTokenAsync(FaceTecApiHeaders headers);
    Task<FaceTecLiveness3dResponse> ProcessLiveness3dAsync(
        FaceTecLiveness3dRequest request, 
        FaceTecApiHeaders headers
    );
    Task<FaceTecIdScanOnlyResponse> ProcessIdScanOnlyAsync(
        FaceTecIdScanOnlyRequest request, 
        FaceTecApiHeaders headers
    );
}
