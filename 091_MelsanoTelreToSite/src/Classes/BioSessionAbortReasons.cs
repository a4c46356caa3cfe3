/*
 * Reasons a bio session can be aborted, numbered explicitly from 1 to 18, each tagged with a short
 * string through the Code attribute from Melsano.DataAnnotations. The values cover user actions,
 * attempt and processor limits, a missing widget, FaceTec client errors, server and API failures,
 * a closed connection and video identification errors. Zero is not a member, so a default value
 * matches none of the reasons.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum BioSessionAbortReasons
    {
        [Code("USR_ABRT")]
        UserAborted = 1,
        [Code("USR_DNST")]
        UserDeviceNotSupported = 2,
        [Code("USR_CLOT")]
        UserClickedOutTooManyTimes = 3,
        [Code("ATP_LMTR")]
        AttemptLimitReached = 4,
        [Code("PCR_TMER")]
        TooManyProcessorErrors = 5,
        [Code("WDG_NPS")]
        WidgetNotPresent = 6,
        [Code("FT_INKEY")]
        FaceTecInvalidKey = 7,
        [Code("FT_HTTPS")]
        FaceTecHttpsRequiredError = 8,
        [Code("FT_FRAME")]
        FaceTecIframeError = 9,
        [Code("FT_INIT")]
        FaceTecInitError = 10,
        [Code("FT_TOKEN")]
        FaceTecSessionTokenError = 11,
        [Code("FT_ERROR")]
        FaceTecUnknownError = 12,
        [Code("SV_ERROR")]
        InternalServerError = 13,
        [Code("API_EXCP")]
        ApiException = 14,
        [Code("PCR_UNKW")]
        UnknownProcessorError = 15,
        [Code("CON_CBE")]
        ConnectionClosedBeforeEnding = 16,
        [Code("VDI_QCE")]
        VideoIdentificationQualityCheckError = 17,
        [Code("VDI_RCE")]
        VideoIdentificationRecordingError = 18,
    }
}
