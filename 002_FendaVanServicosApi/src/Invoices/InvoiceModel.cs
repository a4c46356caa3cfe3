/*
 * Invoice record for a subscription: a name, a creation date, a MaxDate value and two separate
 * decimal cost totals, one notary and one convenience.
 */
using System;

namespace FendaVan.Servicos.Api.Invoices
{
    public class InvoiceModel
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string Name { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public DateTimeOffset MaxDate { get; set; }
        public decimal TotalNotaryCost { get; set; }
        public decimal TotalConvenienceCost { get; set; }


    }
}
