/*
 * Video identification validation start result, carrying only its failure type through
 * FailableResponse.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartVideoIdentificationValidationResponse: FailableResponse<StartVideoIdentificationValidationFailure>
    {
    }
}
