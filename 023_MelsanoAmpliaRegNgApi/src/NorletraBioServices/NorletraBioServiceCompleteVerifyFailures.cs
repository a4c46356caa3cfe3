/*
 * Failures for completing a verification; InvalidFinger implicitly takes 2, so the explicit 3 and
 * 4 continue the sequence.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraBioServices
{
    public enum NorletraBioServiceCompleteVerifyFailures
    {
        NoMatch = 1,
        InvalidFinger,
        // Members the site (006) uses.
        BiometricMismatch = 3,
        InvalidBiometricStatus = 4,
    }
}
