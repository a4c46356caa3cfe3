/*
 * Returns the generated set-password URL as one string.
 */
namespace Grant.Id.Api.Users
{
    public class UserGenerateSetPasswordUrlResponse
    {
        public string Url { get; set; }
    }
}
