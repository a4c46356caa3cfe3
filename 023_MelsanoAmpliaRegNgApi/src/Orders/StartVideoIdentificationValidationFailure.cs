/*
 * Video identification validation failures valued 0 to 2; the first is the default.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum StartVideoIdentificationValidationFailure
    {
        OrderIsNotIssuedByVideoIdentification = 0,
        VideoIdentificationIsNotPendingValidation,
        InValidationByAnotherAgent
    }
}
