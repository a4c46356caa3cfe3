/*
 * Holds the hashes of one document to stamp, as raw bytes. Validation requires Sha2; Sha3 and
 * DocumentName are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.BStamper.Api.Transactions
{
    public class TransactionInputData
    {
        [Required]
        public byte[]? Sha2 { get; set; }
        public byte[]? Sha3 { get; set; }
        public string? DocumentName { get; set; }
    }
}
