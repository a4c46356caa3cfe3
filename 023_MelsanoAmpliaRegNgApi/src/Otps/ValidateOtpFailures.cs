/*
 * OTP validation failures valued 1 to 3: Invalid, Wrong, Expired.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
    public enum ValidateOtpFailures
    {
        Invalid = 1,
        Wrong,
        Expired
    }
}
