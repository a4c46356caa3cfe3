/*
 * Result of checking the face printed on an ID; zero is not a member.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10FaceOnDocumentStatus
    {
        LIKELY_ORIGINAL_FACE = 1,
        CANNOT_CONFIRM_ID_IS_AUTHENTIC = 2,
        NOT_AVAILABLE = 3,
        OCR_TEMPLATE_DOES_NOT_SUPPORT_DETECTION = 4,
    }
}
