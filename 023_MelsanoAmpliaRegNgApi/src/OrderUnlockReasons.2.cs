/*
 * Unlock reasons with a single member, Other, valued 100 with code OTH.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OrderUnlockReasons
    {
        [Melsano.DataAnnotations.Code("OTH")]
        Other = 100,
    }
}
