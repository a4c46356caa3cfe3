/*
 * Holds the AppToken authentication scheme name as a shared constant.
 */
namespace Melsano.Spa.Engine.Authentication;

public static class AppTokenAuthenticationConstants
{
    public const string Scheme = "AppToken";
}
