/*
 * Wraps the per-document inputs of a batch stamp in a sequence that may be null.
 */
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Transactions
{
    public class DocumentBatchInputData
    {
        public IEnumerable<TransactionInputData>? DocumentsData { get; set; }
    }
}
