/*
 * Service place kinds with short Code strings, valued 1 (TechnicalInstallation) through 4
 * (ServicePlace) in declared order.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum ServicePlaceTypes
    {
        [Melsano.DataAnnotations.Code("TI")]
        TechnicalInstallation = 1,
        [Melsano.DataAnnotations.Code("STI")]
        SecundaryTechnicalInstallation,
        [Melsano.DataAnnotations.Code("PP")]
        ProvisionalPost,
        [Melsano.DataAnnotations.Code("SP")]
        ServicePlace
    }
}
