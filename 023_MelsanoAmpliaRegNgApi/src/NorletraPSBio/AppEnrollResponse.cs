namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    /// <summary>
    /// Failure and low-quality body parts of the biometric step.
    /// </summary>
    public class AppEnrollResponse : AppBiometricBaseResponse
    {
    }
}
