/*
 * Transition carries RequiredNonDefault; SignatureToken matches the field
 * StartOrderTransitionResponse returns.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaReg.Api.Order
{
    public class OrderTransitionRequest
    {
        [RequiredNonDefault]
        public OrderTransitions Transition { get; set; }
        public string SignatureToken { get; set; }
        public string Details { get; set; }
    }
}
