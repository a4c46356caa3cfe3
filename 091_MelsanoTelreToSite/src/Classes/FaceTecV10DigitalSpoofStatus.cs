/*
 * Whether the ID looks physical or the user must retry; zero is not a member.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10DigitalSpoofStatus
    {
        LIKELY_PHYSICAL_ID = 1,
        COULD_NOT_CONFIDENTLY_DETERMINE_PHYSICAL_ID_USER_NEEDS_TO_RETRY = 2
    }
}
