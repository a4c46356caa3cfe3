/*
 * Extends TransactionModel with block number and hash, a pending flag, a confirmation count and a
 * timestamp; the counts are BigInteger. It is the base of all three stamp models.
 */
using System;
using System.Numerics;

namespace Melsano.BStamper.Api.Transactions
{
    public class TransactionDetailedModel : TransactionModel
    {
        public BigInteger BlockNumber { get; set; }
        public string? BlockHash { get; set; }
        public bool Pending { get; set; }
        public BigInteger Confirmations { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
    }
}
