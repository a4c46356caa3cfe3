/*
 * Returns the issued certificate bytes alongside the updated OrderModel.
 */
using Melsano.AmpliaReg.Api.OrderType;

namespace Melsano.AmpliaReg.Api.Order
{
    public class IssueCertificateResponse
    {
        public byte[] CertificateContent { get; set; }
        public OrderModel Order { get; set; }
    }
}
