/*
 * Extends the OTP validation result with videoconference access details.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
	public class ValidateVideoconferenceOtpResponse : ValidateOtpResponse
	{
		public ValidateVideoconferenceOtpResponse()
		{
		}
		/// <summary>
		/// Copies the three base fields from an existing result; the two videoconference fields
		/// stay null until they are set.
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
