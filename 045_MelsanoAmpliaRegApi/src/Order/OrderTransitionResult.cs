/*
 * Reports whether a transition succeeded and the order's resulting state.
 */
namespace Melsano.AmpliaReg.Api.Order
{
    public class OrderTransitionResult
    {
        public bool Success { get; set; }
        public OrderModel Order { get; set; }
    }
}
