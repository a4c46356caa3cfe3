/*
 * Service place ambient kinds: Shared is 1 and Dedicated is 2, each with a matching code.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum ServicePlaceAmbientTypes
    {
        [Melsano.DataAnnotations.Code("SHARED")]
        Shared = 1,
        [Melsano.DataAnnotations.Code("DEDICATED")]
        Dedicated
    }
}
