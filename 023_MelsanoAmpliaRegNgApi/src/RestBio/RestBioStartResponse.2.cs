namespace Melsano.AmpliaRegNg.Api.RestBio
{
    /// <summary>
    /// Session URL to send the user to, plus the state to present again when completing.
    /// </summary>
    public class RestBioStartResponse
    {
        /// <summary>
        /// The RestBio session url.
        /// </summary>
        public string SessionUrl { get; set; }

        /// <summary>
        /// The RestBio State.
        /// </summary>
        public string State { get; set; }
    }
}
