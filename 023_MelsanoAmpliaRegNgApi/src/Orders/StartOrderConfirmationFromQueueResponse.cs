/*
 * Outcome of starting order confirmation from the queue: a success flag, a nullable failure reason
 * and the order number.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartOrderConfirmationFromQueueResponse
    {
        public bool Success { get; set; }
        public StartOrderConfirmationFromQueueFailure? Failure { get; set; }
        
        public string OrderNumber { get; set; }
    }
}
