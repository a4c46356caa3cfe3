/*
 * Describes one listed transaction: its date, its type and whether it took place during a trial
 * period.
 */
using System;

namespace Melsano.Signer.Api.Transactions
{
    public class TransactionListItemModel
    {
        public DateTimeOffset Date { get; set; }
        public TransactionTypes Type { get; set; }
        public bool TrialPeriod { get; set; }
    }
}
