/*
 * OTP sending failures: CoolingDown is 1, NoValidMobileNumbersAvailable is 2.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
    public enum SendOtpFailures
    {
        CoolingDown = 1,
        NoValidMobileNumbersAvailable
    }
}
