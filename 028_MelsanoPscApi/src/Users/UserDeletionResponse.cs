/*
 * Deletion result whose Success is true when no UserDeletionFailures value is set.
 */
namespace Melsano.Psc.Api.Users
{
    public class UserDeletionResponse : FailableResponse<UserDeletionFailures>
    {
    }
}
