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
        ValidationFailed = 2,
        // As the server names them (read by 031).
        INVALID_CURRENT_PASSWORD = 3,
        INVALID_NEW_PASSWORD = 4
    }
}
