/*
 * Email factor request whose only setting is the IgnoreIfAlreadyConfirmed flag.
 */
namespace Grant.Id.Api.Users
{
    public class UserEmailFactorRequest
    {
        public bool IgnoreIfAlreadyConfirmed { get; set; }
    }
}
