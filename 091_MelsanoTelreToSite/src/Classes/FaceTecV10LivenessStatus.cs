/*
 * Whether liveness was proven or the user must retry the capture.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10LivenessStatus
    {
        LIVENESS_PROVEN = 1,
        LIVENESS_NOT_PROVEN_USER_NEEDS_TO_RETRY = 2,
    }
}
