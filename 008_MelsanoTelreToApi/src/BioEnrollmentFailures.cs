/*
 * Enumerates why a biometric enrollment can fail, each value with a short CodeAttribute code.
 * Later names reuse earlier numbers as aliases and repeat their codes, so an alias and its target
 * are one value with one code.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    public enum BioEnrollmentFailures
    {
        [CodeAttribute("FACENFND")]
        FaceNotFoundWithSufficientQuality = 1,

        [CodeAttribute("LVS2DFLD")]
        FaceLiveness2dFailed = 2,

        [CodeAttribute("FCCPTFLD")]
        FaceCaptureFailed = 3,

        [CodeAttribute("DCCPTFLD")]
        DocumentCaptureFailed = 4,

        [CodeAttribute("DCNTMTCH")]
        DocumentFaceMatchFailed = 5,

        [CodeAttribute("FACEIDFL")]
        FaceIdentityVerificationFailed = 6,

        [CodeAttribute("DUPFOUND")]
        DuplicatesFound = 7,

        [CodeAttribute("ATREACHD")]
        AttemptsLimitReached = 8,

        [CodeAttribute("ABORTED")]
        SessionAborted = 9,

        // Names another version of the site gives (aliases keep the code of the value they name;
        // new failures continue the numbering).
        [CodeAttribute("FACENFND")]
        ImageQualityCheckFailed = FaceNotFoundWithSufficientQuality,
        /// <summary>
        /// IsSpoof equals FaceLiveness2dFailed, 2, so a switch cannot have case labels for both
        /// names.
        /// </summary>
        [CodeAttribute("LVS2DFLD")]
        IsSpoof = FaceLiveness2dFailed,
        [CodeAttribute("FCCPTFLD")]
        FaceNotCaptured = FaceCaptureFailed,
        [CodeAttribute("DCCPTFLD")]
        IdentificationDocumentNotCaptured = DocumentCaptureFailed,
        [CodeAttribute("FACEIDFL")]
        IdentityVerificationFailed = FaceIdentityVerificationFailed,
        /// <summary>
        /// New values start at 10, right after SessionAborted at 9, so none shares a number with an
        /// earlier failure.
        /// </summary>
        [CodeAttribute("ALRDYENR")]
        AlreadyEnrolled = 10,
        [CodeAttribute("LVNSNPRV")]
        LivenessNotProven = 11,
        [CodeAttribute("UNDEFNED")]
        Undefined = 12,
    }
}
