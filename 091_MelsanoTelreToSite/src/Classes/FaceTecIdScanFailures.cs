/*
 * ID scan failure reasons, each tagged with a Code string. Values 4 through 15 follow the
 * validation steps one for one, in the same order, offset by three. For example, MrzIntegrity is
 * step 7 and MrzIntegrityFailed is 10, so casting a step value directly yields the wrong failure.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecIdScanFailures
    {
        [Code("UNXMD")]
        UnexpectedMedia = 1,
        [Code("MSOCR")]
        MismatchOcrTemplate = 2,
        [Code("INSPF")]
        InconclusiveSpoof = 3,
        [Code("FRT_OCRM")]
        FrontTemplateMatchingFailed = 4,
        [Code("FRT_CORR")]
        FrontCorroborationFailed = 5,
        [Code("FRT_AUTH")]
        FrontAuthenticityFailed = 6,
        [Code("FRT_QUAL")]
        FrontQualityFailed = 7,
        [Code("FRT_MDIT")]
        FrontMediaIntegrityFailed = 8,
        [Code("BCK_OCRM")]
        BackTemplateMatchingFailed = 9,
        [Code("MRZ_INTG")]
        MrzIntegrityFailed = 10,
        [Code("MRZ_CORR")]
        MrzCorroborationFailed = 11,
        [Code("BCK_CORR")]
        BackCorroborationFailed = 12,
        [Code("BCK_AUTH")]
        BackAuthenticityFailed = 13,
        [Code("BCK_QUAL")]
        BackQualityFailed = 14,
        [Code("BCK_MDIT")]
        BackMediaIntegrityFailed = 15
    }
}
