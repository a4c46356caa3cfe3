/*
 * Exception carrying the id of a replayed FaceTec attempt. The parameterless constructor leaves
 * ReplayedAttemptId as Guid.Empty, and neither constructor passes a message to the base.
 */
using System;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public class FaceTecAttemptReplayException : Exception
    {
        public readonly Guid ReplayedAttemptId;

        public FaceTecAttemptReplayException()
        {
        }

        public FaceTecAttemptReplayException(Guid replayedAttemptId)
        {
            ReplayedAttemptId = replayedAttemptId;
        }
    }
}
