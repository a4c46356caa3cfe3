/*
 * Groups payment gateway errors by field: message lists for customer address, card and invoice
 * data, plus flags for an already-paid invoice and an unknown error.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Site.Services.Payments
{
    public interface IGatewayErrorTemplate
    {
        List<string> CustomerZipCode { get; set; }
        List<string> CustomerStreet { get; set; }
        List<string> CustomerNeighborhood { get; set; }
        List<string> CardToken { get; set; }
        List<string> CardDescription { get; set; }
        List<string> InvoiceDueDate { get; set; }
        List<string> InvoiceOrderId { get; set; }
        bool InvoiceIsAlreadyPaid { get; set; }
        bool? UnknownError { get; set; }
    }
}
