/*
 * Whether the full ID was detected or the user must retry.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10FullIDStatus
    {
        FULL_ID_DETECTED = 1,
        COULD_NOT_CONFIDENTLY_DETERMINE_FULL_ID_USER_NEEDS_TO_RETRY = 2,
    }
}
