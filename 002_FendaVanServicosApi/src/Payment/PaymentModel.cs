using System;

namespace FendaVan.Servicos.Api.Payment
{
    /// <summary>
    /// Details about a payment for the service
    /// </summary>
    public class PaymentModel
    {
        /// <summary>
        /// The payment ID
        /// </summary>
        public Guid Id { get; set; }


        /// <summary>
        /// When was the payment process started
        /// </summary>
        public DateTimeOffset DateStarted { get; set; }


        /// <summary>
        /// When was the payment process completed (null if the payment hasn't finished processing yet)
        /// </summary>
        public DateTimeOffset? DateCompleted { get; set; }


        /// <summary>
        /// Has the payment successfully been completed?
        /// </summary>
        public bool? Success { get; set; }


        /// <summary>
        /// The amount registered in this payment
        /// </summary>
        public decimal Value { get; set; }


        /// <summary>
        /// The notary service this payment pays for.
        /// </summary>
        public Guid NotaryServiceId { get; set; }
    }
}
