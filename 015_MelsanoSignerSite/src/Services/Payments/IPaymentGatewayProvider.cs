/*
 * Abstracts a payment gateway behind customer, credit card and invoice operations, so callers work
 * with the site's own entities (Invoice, GatewayCustomer, GatewayInvoice, Creditcard) instead of a
 * provider's API. Customer calls return or take a gateway customer key, which invoice and card
 * calls then take back in.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.Payments;

public interface IPaymentGatewayProvider
{
    /// <summary>
    /// Tells which gateway an implementation serves, so callers can pick one provider among several
    /// by this value.
    /// </summary>
    PaymentGatewayTypes Gateway { get; }

    int CloseInvoiceJobDelayInSeconds { get; }

    Task<string> CreateCustomerAsync(Guid subscriptionId, BillingInformationModel billingInformation);

    Task UpdateCustomerAsync(string gatewayCustomerKey, BillingInformationModel billingInformation);

    /// <summary>
    /// The billingPlanPrice parameter is optional and defaults to null.
    /// </summary>
    Task<GatewayInvoice> CreateInvoiceAsync(
        Invoice invoice,
        DateTime dueDate,
        string gatewayCustomerKey,
        BillingInformationModel billingInformation,
        bool saveChanges,
        BillingPlanPriceModel billingPlanPrice = null);

    /// <summary>
    /// The payment date and method type are nullable, so either may be absent, while totalPaid
    /// always carries a value.
    /// </summary>
    Task<(DateTimeOffset? paymentMethodDate, PaymentMethodTypes? paymentMethodType, decimal totalPaid)> FetchInvoiceAndPaymentAsync(GatewayInvoice gatewayInvoice);

    Task<Creditcard> CreateCustomerCreditcardAsync(
        GatewayCustomer gatewayCustomer,
        string cardToken,
        bool saveChanges,
        string billingAddressJsonStorageId = null,
        bool setAsDefault = false,
        string description = null);

    Task<Creditcard> CreateTemporaryCreditcardForCustomerAsync(
        GatewayCustomer gatewayCustomer,
        string cardToken,
        string description = null);

    Task RemoveCustomerCreditcardAsync(Creditcard creditcard);

    /// <summary>
    /// Both creditcard and token default to null; the interface leaves to each implementation which
    /// of them it uses.
    /// </summary>
    Task<Payment> ChargeInvoiceAsync(
        GatewayInvoice gatewayInvoice,
        GatewayCustomer gatewayCustomer,
        Creditcard creditcard = null,
        string token = null,
        decimal? billingPlanPrice = null);

    Task CancelInvoiceAsync(GatewayInvoice gatewayInvoice);
}
