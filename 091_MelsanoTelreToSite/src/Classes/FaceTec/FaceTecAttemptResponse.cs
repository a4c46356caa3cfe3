/*
 * Adds the session state, optional session and attempt ids, and a session-ended flag to the base
 * FaceTec response.
 */
using Melsano.FaceTec.Api;
using System;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public class FaceTecAttemptResponse : FaceTecBaseResponse
    {
        public string SessionState { get; set; }
        public Guid? SessionId { get; set; }
        public Guid? AttemptId { get; set; }

        public bool SessionEnded { get; set; }
    }
}
