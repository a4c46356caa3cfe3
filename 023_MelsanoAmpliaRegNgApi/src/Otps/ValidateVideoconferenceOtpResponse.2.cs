/*
 * Extends ValidateOtpResponse with an access ticket and a videoconference number, and can be built
 * from a base response.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
    public class ValidateVideoconferenceOtpResponse : ValidateOtpResponse
    {
        public ValidateVideoconferenceOtpResponse() { }

        /// <summary>
        /// Copies only OrderNumber, Failure and SuccessOtpState, leaving the two added strings
        /// null. A null argument throws NullReferenceException.
        /// </summary>
        public ValidateVideoconferenceOtpResponse(ValidateOtpResponse response)
        {
            OrderNumber = response.OrderNumber;
            Failure = response.Failure;
            SuccessOtpState = response.SuccessOtpState;
        }

        public string AccessTicket { get; set; }
        public string VideoconferenceNumber { get; set; }
    }
}
