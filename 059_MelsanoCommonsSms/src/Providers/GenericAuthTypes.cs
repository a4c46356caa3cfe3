/*
 * Enumerates four authentication kinds: none, Basic, Bearer and API key.
 */
namespace Melsano.Commons.Sms.Providers
{
    public enum GenericAuthTypes
    {
        NoAuth = 0,
        Basic = 1,
        Bearer = 2,
        ApiKey = 3,
    }
}
