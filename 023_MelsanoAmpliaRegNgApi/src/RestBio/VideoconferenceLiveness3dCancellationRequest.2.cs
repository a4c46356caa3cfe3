namespace Melsano.AmpliaRegNg.Api.RestBio
{
    // 3d = Rest-Facil
    public class VideoconferenceLiveness3dCancellationRequest
    {
        /// <summary>
        /// The RESTBio state.
        /// This is the identifier used on our side.
        /// </summary>
        public string State { get; set; }
    }
}
