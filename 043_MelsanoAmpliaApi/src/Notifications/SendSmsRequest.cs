namespace Melsano.Amplia.Api.Notifications
{
    /// <summary>
    /// Each successive AttemptNumber changes how the code is delivered, so clients raise it on each
    /// resend.
    /// </summary>
    public class SendSmsRequest
    {
    
        /// <summary>
        /// 1st delivery attempt: default behavior
        /// 2nd: Will use a SMS Provider prefix in order to route the message to a different SMS Provider.
        /// 3rd: Similarly as above, will use an additional prefix (the same prefix is used for the 2nd and 3rd attempts)
        /// 4th: Will ask a phone call for delivering the confirmation code via Viva Voz API
        /// </summary>
        public int AttemptNumber { get; set; }
      
    }
}
