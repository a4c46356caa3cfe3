/*
 * Maps the site's billing models and statuses onto the NFE.io client's models: addresses, the
 * borrower, and invoice and flow statuses. The borrower mapping combines the address, identifier,
 * name and type helpers. Each of those helpers branches on whether the billing type is Individual.
 */
using Melsano.NFEio.Client.Models;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services.NFSe.NFEio
{
    public class NFEioConverter
    {
        public AddressModel Parse(BillingAddressModel billingAddress)
        {
            return new AddressModel()
            {
                Country = "BRA",
                AdditionalInformation = billingAddress.AdditionalAddressInfo,
                Number = billingAddress.AddressNumber,
                PostalCode = billingAddress.ZipCode,
                State = billingAddress.State,
                Street = billingAddress.StreetAddress,
                City = new CityModel()
                {
                    Code = billingAddress.CityCode,
                    Name = billingAddress.City
                },
                District = billingAddress.Neighborhood,
            };
        }

        public long GetIdentifier(BillingInformationModel billingInformation)
        {
            // Any type other than Individual is treated as a company. The identifier goes through
            // Convert.ToInt64, so it must convert to a whole number or the call throws.
            return billingInformation.Type != BillingInformationTypes.Individual ? 
                Convert.ToInt64(billingInformation.Company.Identifier) :
                Convert.ToInt64(billingInformation.Individual.Identifier);
        }

        public string GetName(BillingInformationModel billingInformation)
        {
            return billingInformation.Type != BillingInformationTypes.Individual ? 
                billingInformation.Company.Name :
                billingInformation.Individual.Name;
        }

        public string ToBorrowerType(BillingInformationTypes billingInformationType)
        {
            return billingInformationType == BillingInformationTypes.Individual ? BorrowerTypes.NaturalPerson.ToString() : BorrowerTypes.LegalEntity.ToString();
        }

        public BorrowerModel Parse(BillingInformationModel billingInformation)
        {
            return new BorrowerModel()
            {
                Address = Parse((BillingAddressModel)billingInformation),
                Email = billingInformation.Email,
                FederalTaxNumber = GetIdentifier(billingInformation),
                Name = GetName(billingInformation),
                Type = ToBorrowerType(billingInformation.Type)
            };
        }

        public ReceiptStatus Parse(ServiceInvoiceStatus status)
        {
            // Converts by numeric value, so it relies on both enums giving the same numbers to
            // corresponding members. A number with no ReceiptStatus member passes through as an
            // unnamed value.
            return (ReceiptStatus) status;
        }

        public FlowReceiptStatus Parse(FlowStatus flowStatus)
        {
            // Flow statuses without an explicit case map to UnknownToBeTreated instead of
            // throwing.
            return flowStatus switch
            {
                FlowStatus.Issued => FlowReceiptStatus.Issued,
                FlowStatus.Cancelled => FlowReceiptStatus.Cancelled,
                FlowStatus.Paused => FlowReceiptStatus.Paused,
                FlowStatus.PullFromCityHall => FlowReceiptStatus.PullFromCityHall,
                _ => FlowReceiptStatus.UnknownToBeTreated,
            };
        }
    }
}
