/*
 * Exception for a TotalVoice reply with sucesso false, holding its status, motive and message. Its
 * text shows the motive both by name and by number.
 */
using System;

namespace Melsano.Commons.Sms.Providers
{
    internal class TotalVoiceException : Exception
    {
        public int Status { get; private set; }

        public TotalVoiceMotives Motive { get; set; }

        public string ApiErrorMessage { get; set; }

        public TotalVoiceException(int status, TotalVoiceMotives motive, string apiErrorMessage) :
            base($"Totalvoice API error: {apiErrorMessage} (status: {status}, motive: {motive} ({(int)motive}))")
        {
            Status = status;
            Motive = motive;
            ApiErrorMessage = apiErrorMessage;
        }
    }
}
