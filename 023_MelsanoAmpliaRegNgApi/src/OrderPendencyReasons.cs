using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Certificate order pendency reasons
    /// </summary>
    public enum OrderPendencyReasons
    {
        /// <summary>
        /// Data does not correspond to the holder's data
        /// </summary>
        [Code("DATA_MISM")]
        DataMismatch = 1,
        /// <summary>
        /// The certificate was issued with wrong information
        /// </summary>
        [Code("TYPO")]
        TypingError = 2,
        /// <summary>
        /// Attached files are unreadable
        /// </summary>
        [Code("BAD_FILES")]
        BadFiles = 3,
        /// <summary>
        /// BioPS fraud or suspected fraud
        /// </summary>
        [Code("NORLETRA_FSUS")]
        NorletraPSBioFraudSuspected = 4,
        /// <summary>
        /// The identification process is incomplete or contains errors
        /// </summary>
        [Code("R_SAF")]
        RedoSaf = 5,
        /// <summary>
        /// The videoconference is incomplete on contains errors
        /// </summary>
        [Code("R_VC")]
        RedoVideoconference = 6,
        /// <summary>
        /// Other
        /// </summary>
        [Code("OTH")]
        Other = 100,
        // Members the site (006) uses.
        [Code("FRA_AND_FOR")] FraudAndForgery = 101,
        [Code("LIV_NOT_DON")] LivenessNotDone = 102,
        [Code("SUB_NAM_IN_RFB_MIS")] SubjectNameInRfbMismatch = 103,
    }
}
