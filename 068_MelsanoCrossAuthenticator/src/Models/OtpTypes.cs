namespace Melsano.CrossAuthenticator.Models
{
    /// <summary>
    /// The type of Otp
    /// </summary>
    public enum OtpTypes
    {
        /// <summary>
        /// No type specified, or unknown type
        /// </summary>
        None = 0,

        /// <summary>
        /// Time based code
        /// </summary>
        Totp = 1,

        /// <summary>
        /// Counter based code
        /// </summary>
        Hotp = 2
    }
}
