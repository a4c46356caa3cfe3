using Melsano.AmpliaReg.Api.Order;

namespace Melsano.AmpliaReg.Api.Signature
{
    /// <summary>
    /// Wraps the full order model, documents included, rather than a summary.
    /// </summary>
    public class CompleteSignatureResponse
    {
        /// <summary>
        /// Estado atual da ordem de registro
        /// </summary>
        public OrderModel Order { get; set; }
    }
}
