/*
 * Lists why a biometric session was aborted, each with a CodeAttribute code. After UserAborted the
 * values are numbered implicitly, so UserDeviceNotSupported is 2 and GeolocationNotSupported is
 * 23; inserting a member mid-list would renumber everything after it.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    public enum BioSessionAbortReasons
    {
        [CodeAttribute("USR_ABRT")]
        UserAborted = 1,
        [CodeAttribute("USR_DNST")]
        UserDeviceNotSupported,
        [CodeAttribute("USR_CLOT")]
        UserClickedOutTooManyTimes,
        [CodeAttribute("ATP_LMTR")]
        AttemptLimitReached,
        [CodeAttribute("TX_LMTR")]
        TransactionLimitReached,
        [CodeAttribute("PCR_TMER")]
        TooManyProcessorErrors,
        [CodeAttribute("WDG_NPS")]
        WidgetNotPresent,
        /// <summary>
        /// The FaceTec reasons take 8 to 13 by implicit numbering.
        /// </summary>
        [CodeAttribute("FT_INKEY")]
        FaceTecInvalidKey,
        [CodeAttribute("FT_HTTPS")]
        FaceTecHttpsRequiredError,
        [CodeAttribute("FT_FRAME")]
        FaceTecIframeError,
        [CodeAttribute("FT_INIT")]
        FaceTecInitError,
        [CodeAttribute("FT_TOKEN")]
        FaceTecSessionTokenError,
        [CodeAttribute("FT_ERROR")]
        FaceTecUnknownError,
        [CodeAttribute("SV_ERROR")]
        InternalServerError,
        [CodeAttribute("API_EXCP")]
        ApiException,
        [CodeAttribute("PCR_UNKW")]
        UnknownProcessorError,
        [CodeAttribute("CON_CBE")]
        ConnectionClosedBeforeEnding,
        [CodeAttribute("VDI_QCE")]
        VideoIdentificationQualityCheckError,
        [CodeAttribute("VDI_RCE")]
        VideoIdentificationRecordingError,
        [CodeAttribute("GEO_PDEN")]
        GeolocationPermissionDenied,
        [CodeAttribute("GEO_UNAV")]
        GeolocationUnavailable,
        [CodeAttribute("GEO_TMOT")]
        GeolocationTimeout,
        [CodeAttribute("GEO_NSUP")]
        GeolocationNotSupported,

        // Reasons another version of the site gives.
        [CodeAttribute("TX_LMTR")]
        ExceededTransactionLimit = TransactionLimitReached,
        /// <summary>
        /// Without the explicit 24, TimedOut would follow the alias, which equals
        /// TransactionLimitReached at 5, and become 6, the value of TooManyProcessorErrors.
        /// </summary>
        [CodeAttribute("SES_TMOT")]
        TimedOut = 24,
        [CodeAttribute("UNEXPCTD")]
        Unexpected = 25,
        [CodeAttribute("SES_TXLM")]
        ExceededSessionTransactionLimit = 26,
        [CodeAttribute("FF_ATLM")]
        ExceededFortFaceLivenessAttempts = 27,
        [CodeAttribute("IMG_QCF")]
        ImageQualityCheckFailed = 28,
        [CodeAttribute("LVN_FAIL")]
        LivenessDetectionFailed = 29,

        // Given to the sessions of an enrollment batch aborted all at once.
        [CodeAttribute("BULK_ABT")]
        BulkSessionAbortReason = 30,
    }
}
