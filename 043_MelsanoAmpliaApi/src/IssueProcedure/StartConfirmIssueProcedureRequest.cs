namespace Melsano.Amplia.Api.IssueProcedure
{
    /// <summary>
    /// Raise SmsAttemptNumber on each resend to change the delivery route.
    /// </summary>
    public class StartConfirmIssueProcedureRequest
    {
        /// <summary>
        /// Since the application is unknown in the SMS delivery context, it may provide its 11-bytes hash
        /// for automatically filling the received and confirmed SMS for better user experience.
        /// </summary>
        public string AppHashString { get; set; }

        /// <summary>
        /// 1st attempt: default behavior
        /// 2nd: Will use a SMS Provider prefix in order to route the message to a different SMS Provider.
        /// 3rd: Similarly as above, will use an additional prefix (the same prefix is used for the 2nd and 3rd attempts)
        /// 4th: Will ask a phone call for delivering the confirmation code via Viva Voz API
        /// </summary>
        public int SmsAttemptNumber { get; set; }
    }
}
