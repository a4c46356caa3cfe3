/*
 * Reports quote submission success; FailReason is not nullable, so it holds a default value when
 * unset.
 */
using FendaVan.Servicos.Api.Payment;

namespace FendaVan.Servicos.Api.NotaryServices
{
    public class NotaryQuoteResponse
    {
        public bool Success { get; set; }
        public QuoteSubmissionFailReasons FailReason { get; set; }
    }
}
