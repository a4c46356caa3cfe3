/*
 * Failable response that adds a State string and a nullable CanResendIn count.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CreateAndSendOtpResponse : FailableResponse<CreateAndSendOtpFailures> {
        public string State { get; set; }
        public int? CanResendIn { get; set; }
    }
}
