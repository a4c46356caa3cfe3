/*
 * Webhook authentication schemes pinned to 0 through 4; NoAuth is the default.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum WebhookAuthenticationTypes
    {
        NoAuth = 0,
        Basic = 1,
        Bearer = 2,
        ApiKey = 3,
        CustomAuthorizationHeader = 4
    }
}
