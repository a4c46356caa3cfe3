/*
 * One receipt gateway option at value 0, tied to a Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum ReceiptGatewayTypes
    {
        [Code("NFEIO")] NFEio = 0        
    }
}
