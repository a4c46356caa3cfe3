/*
 * Biometric capture failures. The last three site members follow BiometricEvaluationFailure
 * implicitly as 6, 7 and 8.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum AppBiometricBaseFailures
    {
        BodyPartLowQuality = 1,
        BodyPartDuplicated,
        EvaluateBiometricsFailed,
        IcaoWarnings,
        // Members the site (006) uses.
        BiometricEvaluationFailure = 5,
        AlreadyRegistered,
        Retry,
        ServiceIsUnavailable,
    }
}
