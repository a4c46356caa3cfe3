using System;

namespace FendaVan.Servicos.Api.NotaryServices
{
    /// <summary>
    /// Summary of a notary service processing service
    /// </summary>
    public class NotaryServiceSummary
    {
        /// <summary>
        /// ID of the service
        /// </summary>
        public Guid Id { get; set; }


        /// <summary>
        /// Human-readable sequential number
        /// </summary>
        public string Number { get; set; }


        /// <summary>
        /// Type of the service
        /// </summary>
        public NotaryServiceTypes ServiceType { get; set; }


        /// <summary>
        /// ID of the user that owns the service
        /// </summary>
        public Guid OwnerId { get; set; }


        /// <summary>
        /// Subscription to which this service has been allocated to
        /// </summary>
        public Guid? SubscriptionId { get; set; }


        /// <summary>
        /// Status of the service
        /// </summary>
        public NotaryServiceStatus Status { get; set; }


        /// <summary>
        /// When was the service created
        /// </summary>
        public DateTimeOffset DateCreated { get; set; }


        /// <summary>
        /// When was the service processing completed (if complete)
        /// </summary>
        public DateTimeOffset? DateCompleted { get; set; }


        /// <summary>
        /// When does the notary costs outlined in this object expires
        /// </summary>
        public DateTimeOffset? NotaryCostExpires { get; set; }


        /// <summary>
        /// Notary costs
        /// </summary>
        public decimal? NotaryCost { get; set; }


        /// <summary>
        /// Shipping costs
        /// </summary>
        public decimal? ShippingCost { get; set; }


        /// <summary>
        /// Convenience costs
        /// </summary>
        public decimal? ConvenienceCost { get; set; }


        /// <summary>
        /// Transaction costs
        /// </summary>
        public decimal? TransactionCost { get; set; }


        /// <summary>
        /// When does the quote block expire, allowing the user to submit changes to the service (Before making a payment)
        /// </summary>
        public DateTimeOffset? QuoteBlockLimit { get; set; }
    }
}
