/*
 * Holds a session identifier and a command state as event data, both set once by the constructor
 * and then read-only.
 */
using System;

namespace Melsano.WebPkiApp.Base.Services
{
    public class CommandProcessEventArgs : EventArgs
    {
        public string SessionId { get;}
        public CommandStates CommandState { get;}


        public CommandProcessEventArgs(string sessionId, CommandStates commandState)
        {
            SessionId = sessionId;
            CommandState = commandState;
        }
    }
}
