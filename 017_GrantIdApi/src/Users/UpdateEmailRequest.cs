/*
 * A new email address plus flags for sending an update mail and verification.
 */
namespace Grant.Id.Api.Users
{
    public class UpdateEmailRequest
    {
        public string Email { get; set; }
        public bool SendUpdateEmail { get; set; }
        public bool IsEmailVerified { get; set; }
    }
}
