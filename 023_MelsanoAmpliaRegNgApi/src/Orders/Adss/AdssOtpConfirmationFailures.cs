namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    /// <summary>
    /// InvalidOtp is the only failure, numbered 1; 0 names none.
    /// </summary>
    public enum AdssOtpConfirmationFailures
    {
        InvalidOtp = 1,
        // Members the site (006) uses.
        OtpIsInvalidOrExpired = 2,
    }
}
