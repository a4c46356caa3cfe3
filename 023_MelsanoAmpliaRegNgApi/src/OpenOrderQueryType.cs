namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Open order query types
    /// </summary>
    public enum OpenOrderQueryType
    {
        /// <summary>
        /// Validations in progress
        /// </summary>
        InValidation = 1,
        /// <summary>
        /// Waiting for validation or confirmation
        /// </summary>
        Pending = 2,
        /// <summary>
        /// Waiting for issue or revocation
        /// </summary>
        Other = 3,
        // Members the site (006) uses.
        CurrentValidation = 4,
        CurrentValidationByOtherUser = 5,
        CurrentValidationByOtherUserForManager = 6,
        ToBeValidated = 7,
    }
}
