namespace Melsano.AmpliaRegNg.Api.RestBio
{
    /// <summary>
    /// Starts a RestBio session without sign-in, using the state obtained after a successful OTP
    /// validation.
    /// </summary>
    public class RestBioPublicStartRequest
    {
        /// <summary>
        /// The OTP success state.
        /// This is the identifier used on our side.
        /// This will be used to retrieve infomations that will guarantee that this request is valid.
        /// </summary>
        public string State { get; set; }
    }
}
