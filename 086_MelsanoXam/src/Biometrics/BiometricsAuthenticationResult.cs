/*
 * Authenticated is true only for Succeeded; every other status, including the default Unknown,
 * means not authenticated.
 */
namespace Melsano.Xam.Biometrics
{
    public enum BiometricsAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        Failed,
        Cancel,
        Fallback
    }

    public class BiometricsAuthenticationResult
    {
        public bool Authenticated => Status == BiometricsAuthenticationResultStatus.Succeeded;
        public BiometricsAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
