/*
 * Validation steps of an ID scan, in order: front checks 1 to 5, then back template matching, the
 * MRZ checks and the remaining back checks.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecIdScanValidationSteps
    {
        FrontTemplateMatching = 1,
        FrontCorroboration = 2,
        FrontAuthenticity = 3,
        FrontQuality = 4,
        FrontMediaIntegrity = 5,
        BackTemplateMatching = 6,
        MrzIntegrity = 7,
        MrzCorroboration = 8,
        BackCorroboration = 9,
        BackAuthenticity = 10,
        BackQuality = 11,
        BackMediaIntegrity = 12,
    }
}
