/*
 * Request to send an OTP for a State via a chosen delivery method.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
	public class SendOtpRequest
	{
		public string State { get; set; }
		public OtpDeliveryMethods DeliveryMethod { get; set; }
	}
}
