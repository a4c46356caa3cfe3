/*
 * Maps a FaceTec v10 SDK launch action to the session type that the launch produces, and throws
 * for actions that have none.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes;

public static class FaceTecSdkActionsExtensions
{
    /// <summary>
    /// Startup throws InvalidOperationException, the liveness-then-photo-ID-match action throws
    /// NotSupportedException, and secure official ID photo capture or any unlisted action throws
    /// NotImplementedException, so callers can tell these cases apart by exception type.
    /// </summary>
    public static FaceTecSessionTypes ToSessionType(this FaceTecV10SdkActions action) => action switch {
        FaceTecV10SdkActions.Startup => throw new InvalidOperationException("Startup launches have no session type"),
        FaceTecV10SdkActions.Start3DLiveness => FaceTecSessionTypes.Liveness3d,
        FaceTecV10SdkActions.Start3DLivenessThen3DFaceMatch => FaceTecSessionTypes.Photo3d3d,
        FaceTecV10SdkActions.StartIDScanOnly => FaceTecSessionTypes.IdScan,
        FaceTecV10SdkActions.StartIDScanThen3D2DMatch => FaceTecSessionTypes.PkiIdScan,
        FaceTecV10SdkActions.Start3DLivenessThen3D2DPhotoIDMatch => throw new NotSupportedException(),
        FaceTecV10SdkActions.StartSecureOfficialIDPhotoCapture => throw new NotImplementedException(),
        _ => throw new NotImplementedException()
    };
}
