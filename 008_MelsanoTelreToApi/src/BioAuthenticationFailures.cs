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
        BadSubjectFaceImage = 7,

        // Names another version of the site gives (aliases keep the code of the value they name;
        // new failures continue the numbering).
        [CodeAttribute("MTCH_FLD")]
        FaceNotMatching = NoMatch,
        [CodeAttribute("BD_2DIMG")]
        NoFaceDetectedOnApi = BadImage,
        [CodeAttribute("BD_CPIMG")]
        NoFaceDetected = BadCapturedImage,
        [CodeAttribute("BD_SBIMG")]
        NoFaceDetectedStored = BadSubjectFaceImage,
        [CodeAttribute("OTHER")]
        Other = 8,
        [CodeAttribute("OTHER")]
        Unknown = Other,
        [CodeAttribute("TIMEDOUT")]
        TimedOut = 9,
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
        BadImage = 4,

        // Names another version of the site gives (aliases keep the code of the value they name;
        // new failures continue the numbering).
        [CodeAttribute("MTCH_FLD")]
        NotFound = NoMatch,
        [CodeAttribute("LVNS_FLD")]
        InsufficientLiveness = LivenessFailed,
        [CodeAttribute("LVNS_FLD")]
        SpoofingDetected = LivenessFailed,
        [CodeAttribute("TIMEDOUT")]
        TimedOut = 5,
        [CodeAttribute("UNKNOWN")]
        Unknown = 6,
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
        SessionAborted = 4,

        // Names another version of the site gives (aliases keep the code of the value they name;
        // new failures continue the numbering).
        [CodeAttribute("FCLVNFLD")]
        EmptyFace = FaceLivenessFailed,
        [CodeAttribute("DCCPTFLD")]
        EmptyDocument = DocumentCaptureFailed,
        [CodeAttribute("DCNTMTCH")]
        DocumentFaceMatchFailureOnVerification = DocumentFaceMatchFailed,
        [CodeAttribute("UNKNOWN")]
        UnknownFailure = 5,
    }
}
