/*
 * Exception for a failed TotalVoice call, holding the status, the motive and the API's error text.
 */
using System;

namespace Melsano.Commons.SmsSender.TotalVoice
{
    public class TotalVoiceException : Exception
    {
        public int Status { get; }
        public TotalVoiceMotives Motive { get; }
        public string ApiErrorMessage { get; }

        /// <summary>
        /// The motive appears twice in the message, by enum name and by number, e.g. "motive: X
        /// (5)".
        /// </summary>
        internal TotalVoiceException(int status, TotalVoiceMotives motive, string apiErrorMessage)
            : base($"Totalvoice API error: {apiErrorMessage} (status: {status}, motive: {motive} ({(int)motive}))")
        {
            Status = status;
            Motive = motive;
            ApiErrorMessage = apiErrorMessage;
        }
    }
}
