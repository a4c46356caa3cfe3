/*
 * Result of completing Adss OTP authentication, reporting AdssOtpConfirmationFailures and adding
 * no fields.
 */
namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class CompleteAdssOtpAuthResponse : FailableResponse<AdssOtpConfirmationFailures>
    {
    }
}
