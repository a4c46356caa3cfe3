/*
 * Declares an error template for gateway responses: a list of strings for each customer, card and
 * invoice field, plus flags for an already-paid invoice and an unknown error.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Site.Services.Payments;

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
    /// <summary>
    /// Nullable, unlike InvoiceIsAlreadyPaid, so it can be left unset rather than forced to true or
    /// false.
    /// </summary>
    bool? UnknownError { get; set; }
}
