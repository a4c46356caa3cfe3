namespace Melsano.CrossAuthenticator.Models
{
    /// <summary>
    /// The different types of account.
    /// </summary>
    public enum AccountTypes
    {
        /// <summary>
        /// Default, unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// OTP 
        /// </summary>
        Otp = 1,

        /// <summary>
        /// Biometric
        /// </summary>
        Biometric = 2,

        /// <summary>
        /// Push Notification
        /// </summary>
        PushAuth = 3,

        /// <summary>
        /// Name AccountService uses for OTP accounts
        /// </summary>
        OneTimePass = Otp,

        /// <summary>
        /// Stored by AccountService for a parsed type other than Totp or Hotp
        /// </summary>
        HeadOrTailsPass = 4
    }
}
