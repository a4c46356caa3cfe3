namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Empty body; success is signalled by the response itself.
    /// </summary>
    public class SubmitPhotoResponse
    {
    }
}
