/*
 * Failures of sending and validating one-time passwords. Both enums start at 1, with the originals
 * counting up implicitly and the site's values continuing after them.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
    public enum SendOtpFailures
    {
        CoolingDown = 1,
        NoValidMobileNumbersAvailable,
        OrderNotEditable,
        // Members the site (006) uses.
        Other = 4,
        PhonesWithoutStaticNumbers = 5,
        ShouldWait = 6,
        TooEarlyToResend = 7,
    }

    public enum ValidateOtpFailures
    {
        Invalid = 1,
        Wrong,
        Expired,
        OrderNotEditable,
        // Members the site (006) uses.
        AlreadyExists = 5,
        Incorrect = 6,
        Other = 7,
    }
}
