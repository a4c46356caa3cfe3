/*
 * Debug record for one FaceTec attempt: its id, its session type and an untyped data payload.
 */
using Melsano.TelreTo.Api;
using System;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Debug
{
    public class FaceTecAttemptDebugData
    {
        public Guid AttemptId { get; set; }
        public FaceTecSessionTypes SessionType { get; set; }

        public object Data { get; set; }
    }
}
