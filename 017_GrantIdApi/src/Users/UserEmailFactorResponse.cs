/*
 * Reports whether the email was sent and whether it was already confirmed.
 */
namespace Grant.Id.Api.Users
{
    public class UserEmailFactorResponse
    {
        public bool EmailSent { get; set; }
        public bool EmailAlreadyConfirmed { get; set; }
    }
}
