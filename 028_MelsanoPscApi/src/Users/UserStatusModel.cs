/*
 * Reports a user's status as just a Subject string.
 */
namespace Melsano.Psc.Api.Users
{
    public class UserStatusModel
    {
        public string Subject { get; set; }
    }
}
