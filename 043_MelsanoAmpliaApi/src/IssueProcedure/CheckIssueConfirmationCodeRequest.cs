namespace Melsano.Amplia.Api.IssueProcedure
{
    /// <summary>
    /// Checks the code that was delivered by StartConfirmIssueProcedureRequest.
    /// </summary>
    public class CheckConfirmIssueProcedureRequest
    {
        /// <summary>
        /// The code the user received.
        /// </summary>
        public string ConfirmCode { get; set; }
    }

    /// <summary>
    /// Result of the confirmation code check.
    /// </summary>
    public class CheckConfirmIssueProcedureResponse
    {
        /// <summary>
        /// When false, see CausedLock.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// If true, means that any future attempts may not work due to a fault in this attempt.
        /// </summary>
        public bool CausedLock { get; set; }
    }
}
