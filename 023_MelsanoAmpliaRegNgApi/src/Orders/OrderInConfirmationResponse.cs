/*
 * Response that identifies an order in confirmation by its Number string.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class OrderInConfirmationResponse
    {
        public string Number {get;set;}
    }
}
