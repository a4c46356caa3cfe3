namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Failure and low-quality body parts of the face check the photo passed through.
    /// </summary>
    public class SubmitPhotoResponse : NorletraPSBio.AppBiometricBaseResponse
    {
    }
}
