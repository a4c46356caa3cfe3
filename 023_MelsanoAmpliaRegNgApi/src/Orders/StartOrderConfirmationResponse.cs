/*
 * Order confirmation start outcome: a success flag plus a nullable failure reason.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartOrderConfirmationResponse
    {
        public bool Success { get; set; }
        public StartOrderConfirmationFailure? Failure { get; set; }
    }
}
