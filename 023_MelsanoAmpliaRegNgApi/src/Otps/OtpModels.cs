namespace Melsano.AmpliaRegNg.Api.Otps
{
    /// <summary>
    /// Asks which SMS destinations an OTP can be sent to for the given state.
    /// </summary>
    public class PrepareOtpRequest
    {
        /// <summary>
        /// This is the identifier used on our side.
        /// This will be used to retrieve infomations that will guarantee that this request is valid.
        /// </summary>
        public string State { get; set; }
    }

    public class PrepareOtpResponse
    {
        public bool CanSendSmsToPrincipal { get; set; }
        
        public bool CanSendSmsToAlternative { get; set; }
    }

    public class SendOtpRequest
    {
        /// <summary>
        /// This is the identifier used on our side.
        /// This will be used to retrieve infomations that will guarantee that this request is valid.
        /// </summary>
        public string State { get; set; }

        public OtpDeliveryMethods DeliveryMethod { get; set; }
    }

    /// <summary>
    /// CanResendIn is filled only when sending failed because it was too soon.
    /// </summary>
    public class SendOtpResponse : FailableResponse<SendOtpFailures>
    {
        /// <summary>
        /// When the request fails because it was too soon to send, this field will inform the amount of seconds that the
        /// user must wait before trying again.
        /// </summary>
        public int? CanResendIn { get; set; }
    }

    public class ValidateOtpRequest
    {
        public string State { get; set; }

        public int OtpCode { get; set; }
    }
    
    /// <summary>
    /// On success this returns the order number and the state that later steps accept.
    /// </summary>
    public class ValidateOtpResponse : FailableResponse<ValidateOtpFailures>
    {
        public string OrderNumber { get; set; }
        public string SuccessOtpState { get; set; }
    }

    public class ValidateSuccessOtpRequest
    {
        public string State { get; set; }
    }
}
