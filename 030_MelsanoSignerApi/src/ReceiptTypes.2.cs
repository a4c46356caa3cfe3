/*
 * Single receipt type at value 0, with the Code string NFSE.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum ReceiptTypes
    {
        [Code("NFSE")] NFSe = 0        
    }
}
