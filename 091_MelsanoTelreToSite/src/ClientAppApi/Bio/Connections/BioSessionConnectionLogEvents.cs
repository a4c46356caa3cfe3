/*
 * Kinds of events a bio session connection can log, from per-provider init and processor errors to
 * geolocation errors and debug messages. SessionAbortedWithError is zero, so an unset value reads
 * as that event.
 */
namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Connections
{
    public enum BioSessionConnectionLogEvents
    {
        SessionAbortedWithError = 0,
        FaceTecInitError = 1,
        FortFaceInitError = 2,
        FaceTecProcessorError = 3,
        FortFaceProcessorError = 4,
        FaceTecCameraError = 5,
        VideoIdentificationProcessorError = 6,
        GeolocationCaptureError = 7,
        DebugMessage = 8,
    }
}
