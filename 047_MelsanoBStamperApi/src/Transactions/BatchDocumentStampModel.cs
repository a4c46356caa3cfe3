/*
 * Describes a detailed batch stamp transaction, listing each child DocumentStampModel plus SHA2
 * and SHA3 root hashes as strings.
 */
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Transactions
{
    public class BatchDocumentStampModel : TransactionDetailedModel
    {
        public IEnumerable<DocumentStampModel>? Children { get; set; }
        public string? RootSha2 { get; set; }
        public string? RootSha3 { get; set; }
    }
}
