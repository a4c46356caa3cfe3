/*
 * Dispatches invoice fetching by payment gateway and implements the Iugu steps: creating and
 * updating gateway customers, creating invoices together with their boleto and Pix documents,
 * charging invoices, syncing invoice status, and adding or removing card payment methods. Each
 * Iugu helper builds its request through IuguConverter and calls IIuguService. It then either
 * persists the result through the repositories and blob storage, or only changes entities already
 * held in memory. Whether changes reach the database depends on the saveChanges flags passed down;
 * the fetch path itself calls no save.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using iugu.net.Entity;
using iugu.net.Request;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Payments.Iugu;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Payments;

public partial class PaymentGatewayService
{
    private readonly AppDbContext                    dbContext;
    private readonly CreditcardRepository            creditcardRepository;
    private readonly IuguConfig                      iuguConfig;
    private readonly BlobStorage                     blobStorage;
    private readonly GatewayInvoiceRepository        gatewayInvoiceRepository;
    private readonly PaymentGatewayConfig            paymentGatewayConfig;
    private readonly IIuguService                    iuguService;
    private readonly IuguConverter                   iuguConverter;
    private readonly IOptions<GeneralConfig>         generalConfig;
    private readonly PaymentRepository               paymentRepository;
    private readonly ITimeService                    timeService;
    
    /// <summary>
    /// Only IUGU is handled; any other gateway throws PAYMENT_GATEWAY_NOT_SUPPORTED. The Iugu
    /// fetch's tuple is discarded here, so callers see the result only through the updated
    /// gatewayInvoice and its Invoice.
    /// </summary>
    public async Task FetchInvoiceAsync(GatewayInvoice gatewayInvoice)
    {
        switch (gatewayInvoice.PaymentGateway)
        {
            case PaymentGatewayTypes.IUGU:
            {
                await fetchInvoiceAndPaymentIuguAsync(gatewayInvoice);
                break;
            }
            default:
            {
                throw exceptionBuilder.Api(ErrorCodes.PAYMENT_GATEWAY_NOT_SUPPORTED,
                                           new { Gateway = gatewayInvoice.PaymentGateway });
            }
        }
    }

    #region IUGU

    /// <summary>
    /// The subscription id is sent as a custom variable named subscriptionId along with the
    /// converted billing data. The returned string is the gateway customer key that the update,
    /// charge and card helpers take.
    /// </summary>
    private async Task<string> createCustomerIuguAsync(string                  subscriptionId,
                                                       BillingInformationModel billingInformation)
    {
        var request = iuguConverter.ToCustomerRequest(billingInformation);
        
        request.CustomVariables = new List<CustomVariables>()
        {
            new() { name = "subscriptionId", value = subscriptionId },
        };

        var customerKey = await iuguService.CreateCustomerAsync(request);
        return customerKey;
    }
    
    /// <summary>
    /// Sends the same converted fields as creation but sets no custom variables.
    /// </summary>
    private async Task updateCustomerIuguAsync(string                  customerKey,
                                               BillingInformationModel billingInformation)
    {
        var request = iuguConverter.ToCustomerRequest(billingInformation);
        await iuguService.UpdateCustomerAsync(customerKey, request);
    }
    
    /// <summary>
    /// Passes both the card's GatewayKey (null when no card is given) and the token to the gateway
    /// charge. It then records a Payment for billingPlanValue when supplied, or the invoice value
    /// otherwise. The Payment is in BRL, stamped with local DateTime.Now, uses method CreditCard
    /// and carries the LR code from the charge response.
    /// </summary>
    private async Task<Payment> chargeInvoiceIuguAsync(GatewayInvoice   gatewayInvoice,
                                                       GatewayCustomer  gatewayCustomer,
                                                       Creditcard       creditcard       = null, 
                                                       string           token            = null, 
                                                       decimal?         billingPlanValue = null)
    {
        var invoice = gatewayInvoice.Invoice;
        var customerKey = gatewayCustomer.GatewayCustomerKey;
        var iuguInvoiceKey = gatewayInvoice.GatewayInvoiceKey;
        var chargeResponse = await iuguService.ChargeInvoiceAsync(iuguInvoiceKey, customerKey, creditcard?.GatewayKey, token);

        var payment = await paymentRepository.CreateAsync(invoice.Id,
                                                          billingPlanValue ?? invoice.Value,
                                                          CurrencyTypes.BRL,
                                                          DateTime.Now,
                                                          PaymentMethodTypes.CreditCard,
                                                          chargeResponse.LrCode,
                                                          creditcard,
                                                          true);

        return payment;
    }
    
    /// <summary>
    /// Creates the gateway invoice and downloads its boleto PDF and Pix QR code into blob storage.
    /// Only then does it record the GatewayInvoice, so the record can reference the stored
    /// documents' ids.
    /// </summary>
    private async Task<GatewayInvoice> createInvoiceIuguAsync(Invoice                  invoice,
                                                              DateTime                 dueDate,
                                                              string                   gatewayCustomerKey,
                                                              BillingInformationModel  billingInformation,
                                                              bool                     saveChanges,
                                                              BillingPlanPriceModel    billingPlanPrice = null)
    {
        // A billing plan price overrides the invoice value; the same value goes to the gateway
        // item and to the stored record.
        var value = billingPlanPrice?.Total ?? invoice.Value;
        var productName = paymentGatewayConfig.InvoiceProductName;
        
        if (string.IsNullOrEmpty(productName))
        {
            productName = this.generalConfig.Value.SiteName;
        }
        
        var items = new List<Item>()
        {
            new ()
            {
                // Converts to whole cents: 49.90 gives 4990. The int cast truncates toward zero,
                // so 10.005 gives 1000.
                price_cents = (int) (value * 100),
                description = productName,
                quantity = 1,
            }
        };

        var address = iuguConverter.ToAddressModel(billingInformation);

        var response = await iuguService.CreateInvoiceAsync(gatewayCustomerKey, invoice.Id, dueDate, items, address);


        var bankSlipResponse = await iuguService.GetBankSlipPdf(response);
        var pixQrResponse    = await iuguService.GetPixQrCode(response);
        
        // Each MIME type comes from the response's Content-Type header and is null when the header
        // is absent.
        var bankSlipMimeType = bankSlipResponse.Content?.Headers?.ContentType?.MediaType;
        var pixQrMimeType    = pixQrResponse.Content?.Headers?.ContentType?.MediaType;

        // Each document gets a fresh GUID as its blob name in its own folder, so a repeated
        // invoice creation writes new files.
        var bankSlipStorageId = Guid.NewGuid().ToString();
        await blobStorage.PutAsync(BlobStorageFolders.BankSlip, bankSlipStorageId, await bankSlipResponse.Content.ReadAsStreamAsync());
        
        var pixQrStorageId = Guid.NewGuid().ToString();
        await blobStorage.PutAsync(BlobStorageFolders.PixQr, pixQrStorageId, await pixQrResponse.Content.ReadAsStreamAsync());
        
        // Stores the gateway key, account id, boleto digitable line, both blob ids and MIME types,
        // and the Pix QR code text. Without a plan price, the plan id is null and discount and
        // additional charges are 0. saveChanges is passed through to the repository.
        var gatewayInvoice = await gatewayInvoiceRepository.CreateAsync(value,
                                                              invoice,
                                                              PaymentGatewayTypes.IUGU,
                                                              dueDate,
                                                              response.id,
                                                              iuguConfig.AccountId,
                                                              response.bank_slip.digitable_line,
                                                              bankSlipStorageId,
                                                              bankSlipMimeType,
                                                              pixQrStorageId,
                                                              pixQrMimeType,
                                                              response.Pix.QrCodeText,
                                                              billingPlanPrice?.Id,
                                                              saveChanges,
                                                              billingPlanPrice?.Discount ?? 0,
                                                              billingPlanPrice?.AdditionalCharges ?? 0);

        return gatewayInvoice;
    }
    
    /// <summary>
    /// Returns the paid time, payment method and value for a paid invoice, or (null, null, 0) for
    /// any other status.
    /// </summary>
    private async Task<(DateTimeOffset? PaidAt, PaymentMethodTypes? PaymentMethod, decimal InvoiceValue)> fetchInvoiceAndPaymentIuguAsync(
        GatewayInvoice gatewayInvoice)
    {
        // FetchDate is the date part of the current time in the configured default time zone,
        // while UpdateDate is the full DateTimeOffset.Now.
        var invoiceFetchDate = timeService.GetDateNow().ToDefaultTimeZone(generalConfig)
                                          .Date;

        gatewayInvoice.FetchDate  = invoiceFetchDate;
        gatewayInvoice.UpdateDate = DateTimeOffset.Now;

        var       invoice         = gatewayInvoice.Invoice;
        
        var response = await iuguService.GetInvoiceAsync(gatewayInvoice.GatewayInvoiceKey);

        gatewayInvoice.Status = iuguConverter.GetInvoiceStatus(response.status);

        // For a paid invoice, an unrecognised payment method throws from GetPaymentMethod. By then
        // Status, FetchDate and UpdateDate have already been changed.
        if (gatewayInvoice.Status == GatewayInvoiceStatus.Paid)
        {
            var paidDate       = response.paid_at;
            var paymentMethod  = iuguConverter.GetPaymentMethod(response.PaymentMethod);
            // The cast comes before the division, so it is a decimal division: 4990 cents gives
            // 49.90.
            var paidValue      = (decimal)response.total_cents / 100;
            gatewayInvoice.TaxValue = (decimal)response.taxes_paid_cents / 100;

            // TotalPaid accumulates: the paid value is added to whatever the invoice already
            // holds.
            invoice.TotalPaid += paidValue;
            
            return (paidDate, paymentMethod, paidValue);
        }
        if (gatewayInvoice.Status == GatewayInvoiceStatus.Refunded)
        {
            // Refund details are set only when the response carries refunded cents. Without them,
            // a Refunded status leaves RefundDate and TotalRefunded unchanged.
            if (response.refunded_cents.HasValue)
            {
                gatewayInvoice.RefundDate   = response.refunded_at_iso;
                gatewayInvoice.TotalRefunded = (decimal)response.refunded_cents.Value / 100;
            }
        }

        return (null, null, 0);
    }

    /// <summary>
    /// Removes the payment method at the gateway only, using the owning customer's key; the local
    /// Creditcard is not changed here.
    /// </summary>
    private async Task removeCustomerCreditcardIuguAsync(Creditcard creditcard)
    {
        var gatewayCustomer = creditcard.GatewayCustomer;
        await iuguService.RemovePaymentMethodAsync(gatewayCustomer.GatewayCustomerKey, creditcard.GatewayKey);
    }
    
    /// <summary>
    /// Registers the token as a gateway payment method, maps its brand (an unsupported brand
    /// throws) and creates a Creditcard through the repository with the display number as returned.
    /// setAsDefault makes it the customer's selected card and credit card the default method.
    /// SaveChangesAsync, which also covers these customer changes, runs only when saveChanges is
    /// true.
    /// </summary>
    private async Task<Creditcard> createCustomerCreditcardPaymentIuguAsync(GatewayCustomer gatewayCustomer,
                                                                            string          cardToken,
                                                                            bool            saveChanges,
                                                                            string          billingAddressJsonStorageId = null,
                                                                            bool            setAsDefault              = false,
                                                                            string          description               = null)
    {
        var response = await iuguService.CreatePaymentMethodAsync(gatewayCustomer.GatewayCustomerKey, cardToken, description);
        var data = response.data;

        var brand = iuguConverter.GetBrandCard(data.brand);

        var creditcard = await creditcardRepository.CreateAsync(gatewayCustomer.Id,
                                                                data.HolderName,
                                                                data.Month,
                                                                data.Year,
                                                                response.id,
                                                                brand,
                                                                data.display_number,
                                                                description,
                                                                billingAddressJsonStorageId);

        if (setAsDefault)
        {
            gatewayCustomer.SelectedCreditcardId = creditcard.Id;
            gatewayCustomer.DefaultPaymentMethodType = PaymentMethodTypes.CreditCard;
        }

        if (saveChanges)
        {
            await this.dbContext.SaveChangesAsync();
        }

        return creditcard;
    }
    
    /// <summary>
    /// Makes the same gateway registration as the persisted variant, but only builds the Creditcard
    /// in memory with a new id and adds it to no repository or context. Its display number is
    /// passed through LastNDigits(4).
    /// </summary>
    private async Task<Creditcard> createTemporaryCreditcardForCustomerIuguAsync(GatewayCustomer gatewayCustomer,
                                                                                 string          cardToken,
                                                                                 string          description = null)
    {
        var response = await iuguService.CreatePaymentMethodAsync(gatewayCustomer.GatewayCustomerKey, cardToken, description);
        var data     = response.data;

        var brand = iuguConverter.GetBrandCard(data.brand);

        var creditcard = new Creditcard()
                         {
                             Id                = Guid.NewGuid(),
                             Brand             = brand,
                             Description       = description,
                             DisplayNumber     = data.display_number.LastNDigits(4),
                             GatewayKey        = response.id,
                             HolderName        = data.HolderName,
                             Month             = data.Month,
                             Year              = data.Year,
                             GatewayCustomerId = gatewayCustomer.Id,
                             GatewayCustomer   = gatewayCustomer
                         };

        return creditcard;
    }

    /// <summary>
    /// Cancels at the gateway only; the local GatewayInvoice status is not changed here.
    /// </summary>
    private async Task cancelInvoiceIuguAsync(GatewayInvoice gatewayInvoice)
    {
        await iuguService.CancelInvoiceAsync(gatewayInvoice.GatewayInvoiceKey);
    }

    #endregion
}
