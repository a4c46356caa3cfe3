/*
 * Contracts for sending a videoconference one-time code, keyed by a state string that the response
 * also returns.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class SendVideoconferenceOtpRequest
    {
        public string State { get; set; }
    }

    public class SendVideoconferenceOtpResponse : FailableResponse<SendVideoconferenceOtpFailures>
    {
        public string State { get; set; }
        /// <summary>
        /// Nullable, so a response may carry no wait; CoolingDown is the only named failure.
        /// </summary>
        public int? CanResendIn { get; set; }
    }

    public enum SendVideoconferenceOtpFailures
    {
        CoolingDown = 1
    }
}
