/*
 * Behavior overrides for a FaceTec session, named in upper snake case. Members are numbered 1 to
 * 18 without gaps and none is zero, so default(FaceTecBehaviorOverrides) is not a valid override.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecBehaviorOverrides
    {
        FORCE_RETRY = 1,
        SKIP_USER_CONFIRMATION = 2,
        FORCE_USER_CONFIRMATION = 3,
        SKIP_NFC = 4,
        SKIP_ARR = 5,
        PREVENT_UNIVERSAL_ID_MODE = 6,
        PREVENT_PROCEEDING_WHEN_ANY_CHECKS_FAIL = 7,
        IGNORE_FACE_TAMPERING = 8,
        IGNORE_TEXT_TAMPERING = 9,
        IGNORE_MATCHING = 10,
        IGNORE_UNEXPECTED_MEDIA = 11,
        IGNORE_BARCODE_CHECK = 12,
        IGNORE_MRZ_CHECK = 13,
        IGNORE_FACE_NOT_FOUND = 14,
        IGNORE_OCR_VALIDATION = 15,
        IGNORE_WATERMARK_DETECTION = 16,
        ENFORCE_NFC = 17,
        SKIP_BACK_SCAN = 18,
    }
}
