/*
 * Order validation start outcome: a success flag plus a nullable failure reason.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartOrderValidationResponse
    {
        public bool Success { get; set; }
        public StartOrderValidationFailure? Failure { get; set; }
    }
}
