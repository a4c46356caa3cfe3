/*
 * Maps a liveness provider back to the capture provider of the same name. None yields null, and
 * any value other than FaceTec, DeepEye and None throws NotImplementedException.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes;

public static class FaceLivenessProvidersExtensions
{
    public static FaceCaptureProviders? GetFaceCaptureProvider(this FaceLivenessProviders faceCapture) => faceCapture switch {
        FaceLivenessProviders.FaceTec => FaceCaptureProviders.FaceTec,
        FaceLivenessProviders.DeepEye => FaceCaptureProviders.DeepEye,
        FaceLivenessProviders.None => null,
        _ => throw new NotImplementedException()
    };
}
