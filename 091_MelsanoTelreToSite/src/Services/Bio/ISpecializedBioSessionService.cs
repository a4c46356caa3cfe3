/*
 * Operations on a bio session: finishing it, FortFace liveness capture, the FaceTec liveness and
 * ID-scan flows, conversion to the dashboard model, a sensitive-data summary and result report
 * generation. The FaceTec preparation and result-handling methods share a
 * FaceTecSessionRequestProcessor context, while the other methods take the BioSession directly.
 */
using System.Threading.Tasks;

using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;

using System.IO;
using BioSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSessionModel;

namespace Melsano.TelreTo.Site.Services.Bio;

public interface ISpecializedBioSessionService
{
    /// <summary>
    /// saveChanges defaults to true; passing false leaves persisting the changes to the caller.
    /// </summary>
    Task FinishSessionAsync(BioSession session, bool saveChanges = true);

    Task<FortFaceSdkLivenessResponse> ProcessFortFaceFaceCaptureAsync(BioSession session, FortFaceSdkLivenessRequest request);

    Task PrepareFaceTecLiveness3dRequestAsync(FaceTecSessionRequestProcessor context);

    Task PrepareFaceTecIdScanRequestAsync(FaceTecSessionRequestProcessor context);

    Task HandleFaceTecLiveness3dResultAsync(FaceTecSessionRequestProcessor context);

    FaceTecIdScanEnrichment GetFaceTecIdScanEnrichment(BioSession session);

    Task<FaceTecV10SdkActions> GetNextLiveness3dSdkActionAsync(BioSession session);

    Task<FaceTecV10SdkActions> GetNextIdScanSdkActionAsync(BioSession session);

    Task<BioSessionModel> ToModelAsync(BioSession session);

    /// <summary>
    /// The summary is nullable, so callers must handle a null result.
    /// </summary>
    Task<BioSessionSensitiveDataModel?> GetSessionSensitiveDataSummaryAsync(BioSession session);

    /// <summary>
    /// Writes the report into outStream; forceRegeneration defaults to false.
    /// </summary>
    Task GenerateResultReportAsync(BioSession bioSession, Stream outStream, bool forceRegeneration = false);
}
