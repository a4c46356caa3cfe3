/*
 * Carries the free-text Reason given when an order is reproved.
 */
namespace Melsano.AmpliaReg.Api.Order
{
    public class ReproveOrderRequest
    {
        public string Reason { get; set; }
    }
}
