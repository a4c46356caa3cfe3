/*
 * Describes a base transaction record: its Guid, subscription, transaction hash string, submission
 * time and the Guid of the submitting agent.
 */
using System;

namespace Melsano.BStamper.Api.Transactions
{
    public class TransactionModel
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string? TransactionHash { get; set; }
        public DateTimeOffset SubmissionDate { get; set; }
        public Guid AgentId { get; set; }
    }
}
