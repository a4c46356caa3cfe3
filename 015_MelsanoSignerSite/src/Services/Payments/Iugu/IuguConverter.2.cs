/*
 * Translates between the application's billing models and the Iugu client library's types. Billing
 * information becomes a customer request or an address model, and gateway strings for card brand,
 * invoice status and payment method become application enums. The exception builder is its only
 * state, used to raise API errors for brand or payment method strings with no mapping.
 */
using System;
using iugu.net.Entity;
using iugu.net.Request;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Services.Payments.Iugu;

public class IuguConverter
{
    private readonly ExceptionBuilder exceptionBuilder;

    public IuguConverter(ExceptionBuilder exceptionBuilder)
    {
        this.exceptionBuilder = exceptionBuilder;
    }

    /// <summary>
    /// Name and CPF/CNPJ come from the Individual sub-object when Type is Individual, and from the
    /// Company sub-object for every other type, so the matching sub-object must be set.
    /// </summary>
    public CustomerRequestMessage ToCustomerRequest(BillingInformationModel billingInformation)
    {
        string taxId;
        string name;
        if (billingInformation.Type == BillingInformationTypes.Individual)
        {
            taxId = billingInformation.Individual.Identifier;
            name  = billingInformation.Individual.Name;
        }
        else
        {
            taxId = billingInformation.Company.Identifier;
            name  = billingInformation.Company.Name;
        }
        
        // A non-numeric or empty address number, such as "12A", makes TryParse fail, and the
        // request then carries 0 as the number. The address model keeps the raw string instead.
        Int32.TryParse(billingInformation.AddressNumber, out var addressNumber);
        
        var request = new CustomerRequestMessage()
        {
            Name = name,
            Email = billingInformation.Email,
            CpfOrCnpj = taxId,
            ZipCode = billingInformation.ZipCode,
            Number = addressNumber,
            Complement = billingInformation.AdditionalAddressInfo,
            Street = billingInformation.StreetAddress,
            Neighborhood = billingInformation.Neighborhood
        };

        return request;
    }

    public AddressModel ToAddressModel(BillingInformationModel billingInformation)
    {
        var model = new AddressModel()
                    {
                        Country    = "Brazil",
                        City       = billingInformation.City,
                        District   = billingInformation.Neighborhood,
                        State      = billingInformation.State,
                        Street     = billingInformation.StreetAddress,
                        ZipCode    = billingInformation.ZipCode,
                        Number     = billingInformation.AddressNumber
                    };

        return model;
    }

    public CreditcardBrandTypes GetBrandCard(string cardBrand)
    {
        // The brand is lower-cased before matching, so "VISA" and "Visa" both give Visa. Any other
        // brand throws CARD_BRAND_NOT_SUPPORTED with the brand in the error data.
        switch (cardBrand.ToLower())
        {
            case "master":
                return CreditcardBrandTypes.MasterCard;
            case "visa":
                return CreditcardBrandTypes.Visa;
            case "elo":
                return CreditcardBrandTypes.Elo;
            case "diners":
                return CreditcardBrandTypes.DinersClub;
            case "amex":
                return CreditcardBrandTypes.AmericanExpress;
            default:
                throw exceptionBuilder.Api(ErrorCodes.CARD_BRAND_NOT_SUPPORTED, new { cardBrand });
        }
    }
    
    public GatewayInvoiceStatus GetInvoiceStatus(string iuguInvoiceStatus)
    {
        // The status is upper-cased before the enum lookup, so "paid" is looked up as "PAID".
        return EnumEncoding.GetValue<GatewayInvoiceStatus>(iuguInvoiceStatus.ToUpper());
    }
    
    public PaymentMethodTypes GetPaymentMethod(string paymentMethod)
    {
        // Each method has a live spelling and a _test spelling, and both map to the same value.
        // Matching is case-sensitive, and anything else throws PAYMENT_METHOD_NOT_SUPPORTED.
        switch (paymentMethod)
        {
            case "iugu_credit_card":
            case "iugu_credit_card_test":
                return PaymentMethodTypes.CreditCard;

            case "iugu_bank_slip":
            case "iugu_bank_slip_test":
                return PaymentMethodTypes.Boleto;

            case "iugu_pix":
            case "iugu_pix_test":
                return PaymentMethodTypes.Pix;

            default:
                throw exceptionBuilder.Api(ErrorCodes.PAYMENT_METHOD_NOT_SUPPORTED,
                                           new { PaymentMethod = paymentMethod });
        }
    }

    public DateTime ParseDate(string date)
    {
        // RoundtripKind keeps the string's zone information: a trailing Z gives a Utc-kind value,
        // an explicit offset is converted to local time, and a string with neither stays
        // Unspecified.
        return DateTime.Parse(date, null, System.Globalization.DateTimeStyles.RoundtripKind);
    }
}
