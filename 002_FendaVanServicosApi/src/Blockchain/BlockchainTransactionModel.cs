/*
 * Describes a transaction lookup: Found reports whether it exists, and BlockNumber and
 * Confirmations use BigInteger, which has no fixed size limit, alongside hashes and dates.
 */
using System;
using System.Numerics;

namespace FendaVan.Servicos.Api.Blockchain
{
    public class BlockchainTransactionModel
    {
        public bool Found { get; set; }
        public string TransactionHash { get; set; }
        public DateTimeOffset SubmissionDate { get; set; }
        public BigInteger BlockNumber { get; set; }
        public string BlockHash { get; set; }
        public BigInteger Confirmations { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
