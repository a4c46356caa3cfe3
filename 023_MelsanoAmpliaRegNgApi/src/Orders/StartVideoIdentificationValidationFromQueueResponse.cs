/*
 * Result of starting video identification validation from the queue, with failures and the order
 * number.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartVideoIdentificationValidationFromQueueResponse: FailableResponse<StartVideoIdentificationValidationFromQueueFailure>
    {
        public string OrderNumber { get; set; }
    }
}
