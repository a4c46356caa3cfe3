/*
 * Turns the ID scan validation step that did not pass into its matching failure code, one-to-one
 * across the front-side, back-side and MRZ checks. The mapping carries no notion of step order.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes;

public static class FaceTecIdScanValidationStepsExtensions
{
    /// <summary>
    /// Each of the twelve listed steps maps to its counterpart ending in Failed, for example
    /// BackQuality to BackQualityFailed. Any other step throws NotImplementedException, so a new
    /// validation step needs a failure entry added here before it can be reported.
    /// </summary>
    public static FaceTecIdScanFailures ToFailure(this FaceTecIdScanValidationSteps step) {
        return step switch {
            FaceTecIdScanValidationSteps.FrontTemplateMatching => FaceTecIdScanFailures.FrontTemplateMatchingFailed,
            FaceTecIdScanValidationSteps.FrontCorroboration => FaceTecIdScanFailures.FrontCorroborationFailed,
            FaceTecIdScanValidationSteps.FrontAuthenticity => FaceTecIdScanFailures.FrontAuthenticityFailed,
            FaceTecIdScanValidationSteps.FrontQuality => FaceTecIdScanFailures.FrontQualityFailed,
            FaceTecIdScanValidationSteps.FrontMediaIntegrity => FaceTecIdScanFailures.FrontMediaIntegrityFailed,
            FaceTecIdScanValidationSteps.BackTemplateMatching => FaceTecIdScanFailures.BackTemplateMatchingFailed,
            FaceTecIdScanValidationSteps.MrzIntegrity => FaceTecIdScanFailures.MrzIntegrityFailed,
            FaceTecIdScanValidationSteps.MrzCorroboration => FaceTecIdScanFailures.MrzCorroborationFailed,
            FaceTecIdScanValidationSteps.BackCorroboration => FaceTecIdScanFailures.BackCorroborationFailed,
            FaceTecIdScanValidationSteps.BackAuthenticity => FaceTecIdScanFailures.BackAuthenticityFailed,
            FaceTecIdScanValidationSteps.BackQuality => FaceTecIdScanFailures.BackQualityFailed,
            FaceTecIdScanValidationSteps.BackMediaIntegrity => FaceTecIdScanFailures.BackMediaIntegrityFailed,
            _ => throw new NotImplementedException(),
        };
    }
}
