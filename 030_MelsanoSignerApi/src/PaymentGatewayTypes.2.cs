/*
 * Holds a single payment gateway option at value 0, with its Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum PaymentGatewayTypes
    {
        [Code("IUGU")] Iugu = 0        
    }
}
