/*
 * Single OTP confirmation failure, InvalidOtp, valued 1 so that 0 stays unnamed.
 */
namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public enum AdssOtpConfirmationFailures
    {
        InvalidOtp = 1,
    }
}
