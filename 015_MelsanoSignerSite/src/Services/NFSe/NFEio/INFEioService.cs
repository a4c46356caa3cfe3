/*
 * Service invoices through the NFEio client: one is issued from an invoice and billing data.
 * Afterwards the same string id cancels it or fetches the invoice, its PDF or its XML.
 */
using Melsano.NFEio.Client.Models.Response;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.NFSe.NFEio;

public interface INFEioService
{
    Task<ServiceInvoiceResponse> IssueServiceInvoiceAsync(Invoice invoice, BillingInformationModel billingInformation);
    Task CancelServiceInvoiceAsync(string serviceInvoiceId);
    Task<ServiceInvoiceResponse> GetServiceInvoiceAsync(string serviceInvoiceId);
    Task<Stream> GetServiceInvoicePdfAsync(string serviceInvoiceId);
    Task<Stream> GetServiceInvoiceXmlAsync(string serviceInvoiceId);
}
