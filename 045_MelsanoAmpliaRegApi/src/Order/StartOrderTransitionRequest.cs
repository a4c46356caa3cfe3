/*
 * Starts an order transition with a RequiredNonDefault Transition and optional Details text.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaReg.Api.Order
{
    public class StartOrderTransitionRequest
    {
        [RequiredNonDefault]
        public OrderTransitions Transition { get; set; }
        public string Details { get; set; }

    }
}
