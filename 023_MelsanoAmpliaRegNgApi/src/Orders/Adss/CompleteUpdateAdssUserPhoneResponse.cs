/*
 * OTP completion result for a phone update that also returns an Adss user registration snapshot.
 */
namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class CompleteUpdateAdssUserPhoneResponse : CompleteAdssOtpAuthResponse
    {
        public AdssUserRegistrationModel UserRegistration { get; set; }
    }
}
