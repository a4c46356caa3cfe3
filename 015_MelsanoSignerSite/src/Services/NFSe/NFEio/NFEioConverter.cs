/*
 * Maps between the site's billing models and the NFE.io client models. Billing address and billing
 * information become the borrower sent when issuing a service invoice, and the invoice and flow
 * statuses NFE.io returns become the site's receipt statuses. The methods keep no state and are
 * called both when requests are built and when responses are read.
 */
using System;
using Melsano.NFEio.Client.Models;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;

namespace Melsano.Signer.Site.Services.NFSe.NFEio;

public class NFEioConverter {
    public AddressModel Parse(BillingAddressModel billingAddress) {
        return new AddressModel {
            Country = "BRA",
            AdditionalInformation = billingAddress.AdditionalAddressInfo,
            Number = billingAddress.AddressNumber,
            PostalCode = billingAddress.ZipCode,
            State = billingAddress.State,
            Street = billingAddress.StreetAddress,
            City = new CityModel {
                Code = billingAddress.CityCode,
                Name = billingAddress.City
            },
            District = billingAddress.Neighborhood
        };
    }

    public long GetIdentifier(BillingInformationModel billingInformation) {
        // Any type other than Individual reads the company record. The identifier must convert to
        // a whole number, and leading zeros are dropped, so 01234567890 is sent as 1234567890.
        return (billingInformation.Type == BillingInformationTypes.Individual) ? Convert.ToInt64(billingInformation.Individual.Identifier) : Convert.ToInt64(billingInformation.Company.Identifier);
    }

    public string GetName(BillingInformationModel billingInformation) {
        return (billingInformation.Type == BillingInformationTypes.Individual) ? billingInformation.Individual.Name : billingInformation.Company.Name;
    }

    public string ToBorrowerType(BillingInformationTypes billingInformationType) {
        return ((billingInformationType == BillingInformationTypes.Individual) ? BorrowerTypes.NaturalPerson : BorrowerTypes.LegalEntity).ToString();
    }

    public BorrowerModel Parse(BillingInformationModel billingInformation) {
        return new BorrowerModel {
            Address = Parse((BillingAddressModel)billingInformation),
            Email = billingInformation.Email,
            FederalTaxNumber = GetIdentifier(billingInformation),
            Name = GetName(billingInformation),
            Type = ToBorrowerType(billingInformation.Type)
        };
    }

    public ReceiptStatus Parse(ServiceInvoiceStatus status) {
        // A plain cast keeps the numeric value, so each ServiceInvoiceStatus member must share its
        // underlying value with the matching ReceiptStatus member.
        return (ReceiptStatus)status;
    }

    public FlowReceiptStatus Parse(FlowStatus flowStatus) {
        return flowStatus switch {
            FlowStatus.Cancelled => FlowReceiptStatus.Cancelled, 
            FlowStatus.Issued => FlowReceiptStatus.Issued, 
            FlowStatus.IssueFailed => FlowReceiptStatus.Failed, 
            // The client's flow has no single started state: an invoice on its way to being issued is processing.
            FlowStatus.PullFromCityHall or FlowStatus.WaitingCalculateTaxes or FlowStatus.WaitingDefineRpsNumber or FlowStatus.WaitingSend
                or FlowStatus.WaitingReturn or FlowStatus.WaitingDownload => FlowReceiptStatus.Processing, 
            _ => FlowReceiptStatus.Unknown, 
        };
    }
}
