/*
 * Maps the site's billing information and Iugu's string values onto Iugu request messages, address
 * models and internal enums. Each method is a stateless conversion. The only shared dependency is
 * the exception builder, which turns an unrecognised card brand or payment method into an API
 * error rather than a default.
 */
using System;
using iugu.net.Entity;
using iugu.net.Request;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    public class IuguConverter
    {
        private readonly ExceptionBuilder exceptionBuilder;

        public IuguConverter(ExceptionBuilder exceptionBuilder)
        {
            this.exceptionBuilder = exceptionBuilder;
        }

        /// <summary>
        /// Name and identifier come from the Individual branch only when Type is Individual; any
        /// other type reads the Company branch.
        /// </summary>
        public CustomerRequestMessage ToCustomerRequest(BillingInformationModel billingInformation)
        {
            string identifier;
            string name;

            if (billingInformation.Type == BillingInformationTypes.Individual)
            {
                identifier = billingInformation.Individual.Identifier;
                name = billingInformation.Individual.Name;
            }
            else
            {
                identifier = billingInformation.Company.Identifier;
                name = billingInformation.Company.Name;
            }

            // A number that does not parse is sent as 0 instead of failing: "12" gives 12, while
            // "12A" or null give 0.
            int.TryParse(billingInformation.AddressNumber, out int addressNumber);

            var customerRequest = new CustomerRequestMessage
            {
                Name = name,
                Email = billingInformation.Email,
                CpfOrCnpj = identifier,
                ZipCode = billingInformation.ZipCode,
                Number = addressNumber,
                Complement = billingInformation.AdditionalAddressInfo,
                Street = billingInformation.StreetAddress,
                Neighborhood = billingInformation.Neighborhood
            };

            return customerRequest;
        }

        /// <summary>
        /// Unlike the customer request, the address number keeps its raw string here, and the
        /// country is fixed to Brazil.
        /// </summary>
        public AddressModel ToAddressModel(BillingInformationModel billingInformation)
        {
            var addressModel = new AddressModel
            {
                Country = "Brazil",
                City = billingInformation.City,
                District = billingInformation.Neighborhood,
                State = billingInformation.State,
                Street = billingInformation.StreetAddress,
                ZipCode = billingInformation.ZipCode,
                Number = billingInformation.AddressNumber
            };

            return addressModel;
        }

        public CreditcardBrandTypes GetBrandCard(string cardBrand)
        {
            // The input is lowered first, so "VISA" maps to Visa. Any other brand throws the
            // unsupported-brand API error, which carries the brand that was received.
            return cardBrand.ToLower() switch
            {
                "master" => CreditcardBrandTypes.Master,
                "visa" => CreditcardBrandTypes.Visa,
                "diners" => CreditcardBrandTypes.Diners,
                "elo" => CreditcardBrandTypes.Elo,
                "amex" => CreditcardBrandTypes.Amex,
                _ => throw exceptionBuilder.Api(ErrorCodes.UnsupportedCreditCardBrand, new { cardBrand })
            };
        }

        public GatewayInvoiceStatus GetInvoiceStatus(string iuguInvoiceStatus)
        {
            return EnumEncoding.GetValue<GatewayInvoiceStatus>(iuguInvoiceStatus.ToUpper());
        }

        public PaymentMethodTypes GetPaymentMethod(string paymentMethod)
        {
            // Live and test variants collapse to the same type. Matching is case-sensitive, so
            // "IUGU_PIX" throws the unknown-method error.
            return paymentMethod switch
            {
                "iugu_credit_card_test" => PaymentMethodTypes.CreditCard,
                "iugu_credit_card" => PaymentMethodTypes.CreditCard,

                "iugu_bank_slip" => PaymentMethodTypes.BankSlip,
                "iugu_bank_slip_test" => PaymentMethodTypes.BankSlip,

                "iugu_pix" => PaymentMethodTypes.Pix,
                "iugu_pix_test" => PaymentMethodTypes.Pix,

                _ => throw exceptionBuilder.Api(ErrorCodes.UnknownPaymentMethod, new { paymentMethod }),
            };
        }
            
        public DateTime ParseDate(string date)
        {
            // RoundtripKind keeps the zone the string states: a trailing Z gives a UTC value, an
            // offset gives local time, and no zone gives Unspecified. Unreadable text throws
            // FormatException.
            return DateTime.Parse(date, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }
    }
}
