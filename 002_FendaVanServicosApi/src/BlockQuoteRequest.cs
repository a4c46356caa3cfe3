/*
 * Carries the single decimal amount sent with a block quote request.
 */
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api
{
    public class BlockQuoteRequest
    {
        public decimal Value { get; set; }
    }
}
