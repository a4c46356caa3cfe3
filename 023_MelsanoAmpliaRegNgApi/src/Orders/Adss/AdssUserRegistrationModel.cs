/*
 * Registration snapshot of an Adss user: id, registered flag, a nullable IsActive, an email
 * address and a phone number hint.
 */
namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class AdssUserRegistrationModel
    {
        public string UserId { get; set; }
        public bool IsRegistered { get; set; }
        public bool? IsActive { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumberHint { get; set; }
    }
}
