/*
 * Row of a subscriptions invoice report: subscription name, identifier, date, status, amount and
 * count of documents created.
 */
namespace Melsano.Signer.Site.Services.Reports.Models.Invoices;

public class SubscriptionsInvoiceRowModel
{
    public string Name { get; set; }
    public string Identifier { get; set; }
    public string Date { get; set; }
    public string Status { get; set; }
    public decimal Value { get; set; }
    public int TotalDocumentsCreated { get; set; }
}
