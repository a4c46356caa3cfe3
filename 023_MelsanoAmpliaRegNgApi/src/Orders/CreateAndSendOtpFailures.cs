/*
 * OTP creation failures: CoolingDown is 1, and the order-status failure is 2.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum CreateAndSendOtpFailures
    {
        CoolingDown = 1,
        OrderIsNotWaitingVideoIdentification
    }
}
