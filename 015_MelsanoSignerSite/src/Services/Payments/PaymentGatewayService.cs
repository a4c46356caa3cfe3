/*
 * Routes billing calls to the IPaymentGatewayProvider whose Gateway matches, and records the
 * outcome of invoice operations. New customers and invoices go to the gateway named in the current
 * settings. Calls on existing customers, invoices and cards go to the gateway stored on those
 * records, so they keep reaching it after the setting changes. Invoice creation, charge and
 * cancellation record success; those and fetch record a PaymentGatewayException before rethrowing
 * it. Customer and card calls pass straight through without recording.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Payments.Settings;

namespace Melsano.Signer.Site.Services.Payments;

public partial class PaymentGatewayService
{
    ExceptionBuilder exceptionBuilder;
    private readonly IPaymentGatewaySettingsProvider settingsProvider;
    /// <summary>
    /// Searched in order on each call; the first provider with a matching Gateway is used.
    /// </summary>
    private IEnumerable<IPaymentGatewayProvider> providers;
    private IPaymentGatewayOperationRecorder operationRecorder;

    public PaymentGatewayService(ExceptionBuilder exceptionBuilder, IPaymentGatewaySettingsProvider paymentGatewaySettings, IEnumerable<IPaymentGatewayProvider> providers, IPaymentGatewayOperationRecorder operationRecorder)
    {
        this.exceptionBuilder = exceptionBuilder;
        settingsProvider = paymentGatewaySettings;
        this.providers = providers;
        this.operationRecorder = operationRecorder;
    }

    /// <summary>
    /// Reads settings on every get; 0 when no provider is registered for the configured gateway.
    /// </summary>
    public int CloseInvoiceJobDelayInSeconds
    {
        get
        {
            return providers.FirstOrDefault(p => p.Gateway == settingsProvider.Get().General.Gateway)?.CloseInvoiceJobDelayInSeconds ?? 0;
        }
    }

    public async Task<string> CreateCustomerAsync(Guid subscriptionId, BillingInformationModel billingInformation)
    {
        var provider = getProvider(settingsProvider.Get().General.Gateway);
        return await provider.CreateCustomerAsync(subscriptionId, billingInformation);
    }

    public async Task UpdateCustomerAsync(GatewayCustomer gatewayCustomer, BillingInformationModel billingInformation)
    {
        var provider = getProvider(gatewayCustomer.PaymentGateway);
        await provider.UpdateCustomerAsync(gatewayCustomer.GatewayCustomerKey, billingInformation);
    }

    public async Task<GatewayInvoice> CreateInvoiceAsync(Invoice invoice, DateTime dueDate, string customerKey, BillingInformationModel billingInformation, bool saveChanges, BillingPlanPriceModel billingPlanPrice = null)
    {
        // Settings are read once so the gateway used for the call and the account key recorded on
        // failure come from the same snapshot.
        var settings = settingsProvider.Get();
        var gateway = settings.General.Gateway;
        try
        {
            var gatewayInvoice = await getProvider(gateway).CreateInvoiceAsync(invoice, dueDate, customerKey, billingInformation, saveChanges, billingPlanPrice);
            // ForGatewayInvoice runs first so the recorded Value is the gateway invoice's amount;
            // the later ForInvoice only resets InvoiceId and SubscriptionId from the invoice
            // passed in and keeps that Value.
            await operationRecorder.RecordAsync(PaymentGatewayOperationEntry.Success(PaymentGatewayOperationTypes.CreateInvoice, gateway).ForGatewayInvoice(gatewayInvoice).ForInvoice(invoice));

            return gatewayInvoice;
        }
        catch (PaymentGatewayException ex)
        {
            var entry = PaymentGatewayOperationEntry.Failure(PaymentGatewayOperationTypes.CreateInvoice, ex).ForInvoice(invoice);
            // no gatewayInvoice exists for new invoices, so get account key from settings
            entry.GatewayAccountKey = settings.GetAccountKey(gateway);
            // The entry is saved before the rethrow; with PaymentGatewayOperationRecorder a
            // failure to save is logged and does not replace the original exception.
            await operationRecorder.RecordAsync(entry);
            throw;
        }
    }

    public async Task<(DateTimeOffset? paymentDate, PaymentMethodTypes? paymentMethod, decimal value)> FetchInvoiceAndPaymentAsync(GatewayInvoice gatewayInvoice)
    {
        try
        {
            // Only failures are recorded for fetches.
            return await getProvider(gatewayInvoice.PaymentGateway).FetchInvoiceAndPaymentAsync(gatewayInvoice);
        }
        catch (PaymentGatewayException ex)
        {
            await operationRecorder.RecordAsync(PaymentGatewayOperationEntry.Failure(PaymentGatewayOperationTypes.FetchInvoice, ex).ForGatewayInvoice(gatewayInvoice));
            throw;
        }
    }

    public async Task<Creditcard> CreateCustomerCreditcardAsync(GatewayCustomer gatewayCustomer, string cardToken, string billingAddressJsonStorageId = null, bool setAsDefault = false, string? description = null, bool saveChanges = true)
    {
        var provider = getProvider(gatewayCustomer.PaymentGateway);
        return await provider.CreateCustomerCreditcardAsync(gatewayCustomer, cardToken, saveChanges, billingAddressJsonStorageId, setAsDefault, description);
    }

    public async Task<Creditcard> CreateTemporaryCreditcardForCustomerAsync(GatewayCustomer gatewayCustomer, string cardToken, string? description = null)
    {
        var provider = getProvider(gatewayCustomer.PaymentGateway);
        return await provider.CreateTemporaryCreditcardForCustomerAsync(gatewayCustomer, cardToken, description);
    }

    public async Task RemoveCustomerCreditcardAsync(Creditcard creditcard)
    {
        await getProvider(creditcard.GatewayCustomer.PaymentGateway).RemoveCustomerCreditcardAsync(creditcard);
    }

    public async Task<Payment> ChargeInvoiceAsync(GatewayInvoice gatewayInvoice, GatewayCustomer gatewayCustomer, Creditcard? creditcard = null, string? token = null, decimal? billingPlanPrice = null)
    {
        var gateway = gatewayInvoice.PaymentGateway;
        try
        {
            // A payment that comes back not valid is not an exception: it is recorded as LrFailure
            // with the payment's LrCode and still returned to the caller.
            var payment = await getProvider(gateway).ChargeInvoiceAsync(gatewayInvoice, gatewayCustomer, creditcard, token, billingPlanPrice);
            var entry = payment.IsValid
                ? PaymentGatewayOperationEntry.Success(PaymentGatewayOperationTypes.ChargeInvoice, gateway)
                : PaymentGatewayOperationEntry.LrFailure(PaymentGatewayOperationTypes.ChargeInvoice, gateway, payment.LrCode);
            // WithValue runs before ForGatewayInvoice so the charged amount wins; the invoice
            // amount fills Value only if payment.Value is null.
            await operationRecorder.RecordAsync(entry.WithValue(payment.Value).ForGatewayInvoice(gatewayInvoice));

            return payment;
        }
        catch (PaymentGatewayException ex)
        {
            // The requested billingPlanPrice is recorded; when it is null, ForGatewayInvoice
            // supplies the invoice's value instead.
            var entry = PaymentGatewayOperationEntry.Failure(PaymentGatewayOperationTypes.ChargeInvoice, ex).WithValue(billingPlanPrice);
            await operationRecorder.RecordAsync(entry.ForGatewayInvoice(gatewayInvoice));
            throw;
        }
    }

    public async Task CancelInvoiceAsync(GatewayInvoice gatewayInvoice)
    {
        try
        {
            await getProvider(gatewayInvoice.PaymentGateway).CancelInvoiceAsync(gatewayInvoice);
            await operationRecorder.RecordAsync(PaymentGatewayOperationEntry.Success(PaymentGatewayOperationTypes.CancelInvoice, gatewayInvoice.PaymentGateway).ForGatewayInvoice(gatewayInvoice));
        }
        catch (PaymentGatewayException ex)
        {
            await operationRecorder.RecordAsync(PaymentGatewayOperationEntry.Failure(PaymentGatewayOperationTypes.CancelInvoice, ex).ForGatewayInvoice(gatewayInvoice));
            throw;
        }
    }

    /// <summary>
    /// Throws the GatewayNotAvailable API error built by exceptionBuilder when no registered
    /// provider handles the gateway.
    /// </summary>
    private IPaymentGatewayProvider getProvider(PaymentGatewayTypes gateway)
    {
        return providers.FirstOrDefault(p => p.Gateway == gateway) ?? throw exceptionBuilder.Api(ErrorCodes.GatewayNotAvailable, new { gateway });
    }
}
