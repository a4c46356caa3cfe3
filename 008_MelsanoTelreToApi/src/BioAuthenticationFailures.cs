using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Stored and sent as codes; a code can repeat in another enum, so read it with the enum it
    /// belongs to.
    /// </summary>
    public enum BioAuthenticationFailures
    {
        /// <summary>
        /// Codes 1 to 4 match BioIdentificationFailures in both value and code.
        /// </summary>
        [CodeAttribute("CPTR_FLD")]
        CaptureFailed = 1,

        [CodeAttribute("LVNS_FLD")]
        LivenessFailed = 2,

        [CodeAttribute("MTCH_FLD")]
        NoMatch = 3,

        [CodeAttribute("BD_2DIMG")]
        BadImage = 4,

        /// <summary>
        /// Same code as BioEnrollmentFailures.FaceIdentityVerificationFailed, though the number
        /// differs (5 here, 6 there).
        /// </summary>
        [CodeAttribute("FACEIDFL")]
        FaceIdentityVerificationFailed = 5,

        [CodeAttribute("BD_CPIMG")]
        BadCapturedImage = 6,

        [CodeAttribute("BD_SBIMG")]
        BadSubjectFaceImage = 7
    }

    /// <summary>
    /// Subset of the authentication failures with the same numbers and codes.
    /// </summary>
    public enum BioIdentificationFailures
    {
        [CodeAttribute("CPTR_FLD")]
        CaptureFailed = 1,

        [CodeAttribute("LVNS_FLD")]
        LivenessFailed = 2,

        [CodeAttribute("MTCH_FLD")]
        NoMatch = 3,

        [CodeAttribute("BD_2DIMG")]
        BadImage = 4
    }
    
    /// <summary>
    /// DCCPTFLD, DCNTMTCH and ABORTED are also used in BioEnrollmentFailures, with other numbers.
    /// </summary>
    public enum BioLivenessFailures
    {
        [CodeAttribute("FCLVNFLD")]
        FaceLivenessFailed = 1,

        [CodeAttribute("DCCPTFLD")]
        DocumentCaptureFailed = 2,

        [CodeAttribute("DCNTMTCH")]
        DocumentFaceMatchFailed = 3,

        [CodeAttribute("ABORTED")]
        SessionAborted = 4
    }
}
