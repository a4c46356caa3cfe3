/*
 * Maps a face capture provider to the liveness provider of the same name. Null, or any value other
 * than FaceTec and DeepEye, throws NotImplementedException instead of returning null.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes;

public static class FaceCaptureProvidersExtensions
{
    public static FaceLivenessProviders? GetLivenessProvider(this FaceCaptureProviders? faceCapture) => faceCapture switch {
        FaceCaptureProviders.FaceTec => FaceLivenessProviders.FaceTec,
        FaceCaptureProviders.DeepEye => FaceLivenessProviders.DeepEye,
        _ => throw new NotImplementedException()
    };
}
