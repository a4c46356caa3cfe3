namespace Melsano.AmpliaRegNg.Api.RestBio
{
    /// <summary>
    /// Completes a RestBio session. It needs both the RestBio ticket and this service's own state
    /// so the two sides can be matched.
    /// </summary>
    public class RestBioCompleteRequest
    {
        /// <summary>
        /// The rest-bio ticket.
        /// This is the identifier used on RestBio's side.
        /// </summary>
        public string Ticket { get; set; }

        /// <summary>
        /// The rest-bio state.
        /// This is the identifier used on our side.
        /// </summary>
        public string State { get; set; }
    }
}
