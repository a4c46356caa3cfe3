/*
 * Wraps calls to the Iugu API, using the request and response types from the iugu.net library.
 * Customer, payment method and invoice operations go through it, each identified by Iugu-side
 * string keys.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using iugu.net.Entity;
using iugu.net.Request;

namespace Melsano.Signer.Site.Services.Payments.Iugu;

public interface IIuguService
{
    Task<string> CreateCustomerAsync(CustomerRequestMessage customerRequest);

    Task UpdateCustomerAsync(string customerId, CustomerRequestMessage customerRequest);

    Task<CustomerModel> GetCustomerAsync(string id);

    Task<PaymentMethodModel> CreatePaymentMethodAsync(string customerId, string cardToken, string description = null);

    Task<PaymentMethodModel> GetPaymentMethodAsync(string customerId, string paymentMethodId);

    Task<PaymentMethodModel> RemovePaymentMethodAsync(string customerId, string paymentMethodId);

    /// <summary>
    /// Takes the local invoice id as an int, while GetInvoiceAsync and CancelInvoiceAsync take
    /// Iugu's string invoice id.
    /// </summary>
    Task<InvoiceModel> CreateInvoiceAsync(string customerId, int invoiceId, DateTime dueDate, List<Item> items, AddressModel addressModel);

    Task<InvoiceModel> GetInvoiceAsync(string invoiceId);

    Task<iugu.net.Response.ChargeResponseMessage> ChargeInvoiceAsync(string invoiceKey, string customerKey, string paymentMethodKey = null, string token = null);

    /// <summary>
    /// Returns the raw HttpResponseMessage rather than a parsed model, so callers read the body
    /// themselves.
    /// </summary>
    Task<HttpResponseMessage> GetBankSlipPdf(InvoiceModel invoice);
    Task<HttpResponseMessage> GetPixQrCode(InvoiceModel invoice);

    Task<InvoiceModel> CancelInvoiceAsync(string invoiceId);
}
