using System;

namespace Melsano.TelreTo.Api.Bio.Sessions
{
    /// <summary>
    /// Result of starting any bio session; SessionType says which kind was created.
    /// </summary>
    public class StartBioSessionResponse
    {
        public BioSessionTypes SessionType { get; set; }
        /// <summary>
        /// Identifies the started session in later status calls.
        /// </summary>
        public Guid SessionId { get; set; }
        /// <summary>
        /// URL which the user should access to perform the session.
        /// </summary>
        public string SessionUrl { get; set; }
    }
}
