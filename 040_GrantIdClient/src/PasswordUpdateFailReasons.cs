namespace Grant.Id.Client
{
    /// <summary>
    /// Reasons for a password update fail.
    /// </summary>
    public enum PasswordUpdateFailReasons
    {
        /// <summary>
        /// Starts at 1, so 0 matches no reason.
        /// </summary>
        PasswordMismatch = 1,
        ValidationFailed = 2
    }
}
