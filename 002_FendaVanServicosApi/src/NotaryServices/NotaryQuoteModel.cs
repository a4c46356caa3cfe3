/*
 * A quote's notary and convenience costs, with the time the notary cost expires.
 */
using System;

namespace FendaVan.Servicos.Api.NotaryServices
{
    public class NotaryQuoteModel
    {
        public decimal NotaryCost { get; set; }
        public decimal ConvenienceCost { get; set; }
        public DateTimeOffset NotaryCostExpiresOn { get; set; }
    }
}
