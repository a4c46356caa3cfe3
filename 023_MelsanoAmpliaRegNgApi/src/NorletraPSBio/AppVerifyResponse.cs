namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    /// <summary>
    /// Empty response.
    /// </summary>
    public class AppVerifyResponse
    {
    }
}
