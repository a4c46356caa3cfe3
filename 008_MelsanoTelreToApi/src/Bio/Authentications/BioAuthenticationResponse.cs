/*
 * Adds a session id to a failable result typed by BioAuthenticationFailures.
 */
using System;

namespace Melsano.TelreTo.Api.Bio.Authentications
{
    public class BioAuthenticationResponse : FailableResponse<BioAuthenticationFailures>
    {
        public Guid SessionId { get; set; }
    }
}
