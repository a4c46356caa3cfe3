/*
 * Receipt action waiting to run: Issue is 0 and Cancel is 1.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum ReceiptPendingActionTypes
    {        
        [Code("ISSUE")] Issue = 0,
        [Code("CANCEL")] Cancel = 1
    }
}
