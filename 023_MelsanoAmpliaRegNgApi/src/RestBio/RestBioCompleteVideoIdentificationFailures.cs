/*
 * Video identification completion failures valued 1 (Aborted) through 6 (FaceMatchFailed).
 */
namespace Melsano.AmpliaRegNg.Api.RestBio
{
    public enum RestBioCompleteVideoIdentificationFailures
    {
        Aborted = 1,
        Unknown,
        LivenessFailed,
        DocumentCaptureFailed,
        VideoCaptureFailed,
        FaceMatchFailed
    }
}
