/*
 * Result of checking the text printed on an ID; zero is not a member.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10TextOnDocumentStatus
    {
        LIKELY_ORIGINAL_TEXT = 1,
        CANNOT_CONFIRM_ID_IS_AUTHENTIC = 2,
        NOT_AVAILABLE = 3,
    }
}
