/*
 * Holds only the string Id sent back after creating an application user.
 */
namespace Grant.Id.Api.Applications
{
    public class ApplicationCreateUserResponse
    {
        public string Id { get; set; }
    }
}
