namespace Melsano.Amplia.Api.IssueProcedure
{
    /// <summary>
    /// The response from creating an issue procedure.
    /// </summary>
    public class StartIssueProcedureResponse4 : StartIssueProcedureResponse3
    {
        /// <summary>
        /// The confirmation mode required for certificate issue.
        /// </summary>
        public IssueProcedureConfirmationModes? ConfirmationMode { get; set; }
    }
}
