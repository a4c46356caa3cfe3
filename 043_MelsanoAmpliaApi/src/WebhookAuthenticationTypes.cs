using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api
{
    /// <summary>
    /// NoAuth is zero, so an unset value means no authentication.
    /// </summary>
    public enum WebhookAuthenticationTypes
    {
        NoAuth = 0,
        Basic = 1,
        Bearer = 2,
        ApiKey = 3,
        CustomAuthorizationHeader = 4,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("CustomAuthorizationHeader")] Custom = CustomAuthorizationHeader,
    }
}
