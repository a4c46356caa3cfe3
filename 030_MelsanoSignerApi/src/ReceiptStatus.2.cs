/*
 * Receipt states numbered 0 to 4; Error, not None, is 0 and is therefore the default value.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum ReceiptStatus
    {
        [Code("ERROR")] Error = 0,
        [Code("NONE")] None = 1,
        [Code("CREATED")] Created = 2,
        [Code("ISSUED")] Issued = 3,
        [Code("CANCELLED")] Cancelled = 4,        
    }
}
