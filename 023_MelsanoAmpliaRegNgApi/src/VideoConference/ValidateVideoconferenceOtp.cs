/*
 * Contracts for checking a videoconference one-time code; a response can carry an access ticket
 * plus order and videoconference numbers.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class ValidateVideoconferenceOtpRequest
    {
        public int OtpCode { get; set; }
        public string State { get; set; }
    }

    public class ValidateVideoconferenceOtpResponse : FailableResponse<ValidateVideoconferenceOtpFailures>
    {
        public string AccessTicket { get; set; }
        public string OrderNumber { get; set; }
        public string VideoconferenceNumber { get; set; }
    }

    public enum ValidateVideoconferenceOtpFailures
    {
        /// <summary>
        /// InvalidOtp is 0, the enum default, unlike the other failure enums here, which start at
        /// 1.
        /// </summary>
        InvalidOtp = 0,
    }
}
