/*
 * Answers whether a user can be found, as a single CanBeFound flag.
 */
namespace Melsano.Spa.Api.Users
{
    public class UserDiscoveryResponse
    {
        public bool CanBeFound { get; set; }
    }
}
