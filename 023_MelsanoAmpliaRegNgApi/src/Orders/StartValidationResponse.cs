/*
 * Validation start result with StartValidationFailures and the order number.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartValidationResponse: FailableResponse<StartValidationFailures>
    {
        public string OrderNumber { get; set; }
    }
}
