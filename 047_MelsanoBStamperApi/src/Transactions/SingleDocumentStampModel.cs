/*
 * Describes a detailed transaction for one stamped document, adding its SHA2 and SHA3 hash strings
 * and the document name.
 */
namespace Melsano.BStamper.Api.Transactions
{
    public class SingleDocumentStampModel : TransactionDetailedModel
    {
        public string? Sha2 { get; set; }
        public string? Sha3 { get; set; }
        public string? DocumentName { get; set; }
    }
}
