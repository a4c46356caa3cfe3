/*
 * Adapts the non-generic ISpecializedBioSessionService interface to one BioSession subtype. Each
 * public interface method casts the incoming session to TBioSession and forwards it with the
 * request to a protected abstract overload. A subclass therefore implements finishing and the
 * FortFace and FaceTec capture steps against its own session type only.
 */
using System.Threading.Tasks;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.Bio;

public abstract class SpecializedBioSessionServiceBase<TBioSession> : ISpecializedBioSessionService
    where TBioSession : BioSession
{

    /// <summary>
    /// Every interface call goes through this single session.Cast&lt;TBioSession&gt;() call, so the
    /// conversion from the shared BioSession type lives in one place.
    /// </summary>
    protected TBioSession CastSession(BioSession session)
    {
        return session.Cast<TBioSession>();
    }

    #region Interface implementations

    public Task FinishSessionAsync(BioSession session, bool saveChanges = true)
    {
        // CastSession returns TBioSession, so overload resolution picks the protected abstract
        // overload, not this method, and the call does not recurse; the same holds for the ID-scan
        // wrapper.
        return FinishSessionAsync(CastSession(session), saveChanges);
    }

    public Task<FortFaceSdkLivenessResponse> ProcessFortFaceFaceCaptureAsync(BioSession session, FortFaceSdkLivenessRequest request)
    {
        return ProcessFortFaceCaptureAsync(CastSession(session), request);
    }

    public Task<FaceTecLiveness3dResponse> ProcessFaceTecFaceCaptureAsync(BioSession session, FaceTecLiveness3dRequest request)
    {
        return ProcessFaceTecCaptureAsync(CastSession(session), request);
    }

    public Task<FaceTecIdScanClientResponse> ProcessFaceTecIdScanAsync(BioSession session, FaceTecIdScanOnlyRequest request)
    {
        return ProcessFaceTecIdScanAsync(CastSession(session), request);
    }

    #endregion

    #region Abstract methods

    protected abstract Task FinishSessionAsync(TBioSession session, bool saveChanges = true);

    protected abstract Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(TBioSession session, FortFaceSdkLivenessRequest request);

    protected abstract Task<FaceTecLiveness3dResponse> ProcessFaceTecCaptureAsync(TBioSession session, FaceTecLiveness3dRequest request);

    protected abstract Task<FaceTecIdScanClientResponse> ProcessFaceTecIdScanAsync(TBioSession session, FaceTecIdScanOnlyRequest request);

    #endregion
}
