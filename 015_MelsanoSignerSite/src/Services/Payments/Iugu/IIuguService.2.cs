/*
 * Wraps the iugu payment API through the iugu.net library: customers, card payment methods created
 * from card tokens, and invoices that can be created, read, charged and cancelled, with bank slip
 * PDF and Pix QR code downloads returned as raw HTTP responses.
 */
using iugu.net.Entity;
using iugu.net.Request;
using iugu.net.Response;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    public interface IIuguService
    {
        Task<string> CreateCustomerAsync(CustomerRequestMessage customerRequest);
        Task UpdateCustomerAsync(string customerId, CustomerRequestMessage customerRequest);
        Task<CustomerModel> GetCustomerAsync(string id);
        Task<PaymentMethodModel> CreatePaymentMethodAsync(string customerId, string cardToken, string description = null);
        Task<PaymentMethodModel> GetPaymentMethodAsync(string customerId, string paymentMethodId);
        Task<PaymentMethodModel> RemovePaymentMethodAsync(string customerId, string paymentMethodId);
        Task<InvoiceModel> CreateInvoiceAsync(string customerId, int invoiceId, DateTime dueDate, List<Item> items, AddressModel addressModel);
        Task<InvoiceModel> GetInvoiceAsync(string invoiceId);
        /// <summary>
        /// A charge can name a saved payment method or pass a card token; both default to null.
        /// </summary>
        Task<ChargeResponseMessage> ChargeInvoiceAsync(string invoiceKey, string customerKey, string paymentMethodKey = null, string token = null);
        Task<HttpResponseMessage> GetBankSlipPdf(InvoiceModel invoice);
        Task<HttpResponseMessage> GetPixQrCode(InvoiceModel invoice);
        Task<InvoiceModel> CancelInvoiceAsync(string invoiceId);
    }
}
