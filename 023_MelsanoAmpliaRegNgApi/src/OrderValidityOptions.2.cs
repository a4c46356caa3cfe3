/*
 * Expiry filter values; Any is 0 and therefore the default.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OrderValidityOptions
    {
        Any,
        Expired,
        NotExpired
    }
}
