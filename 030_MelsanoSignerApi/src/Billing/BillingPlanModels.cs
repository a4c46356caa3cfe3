/*
 * Holds the shapes for billing plans, organization billing settings, plan payments and the billed
 * party's identification. A plan appears as BillingPlanModel, as BillingPlanData without an Id,
 * and as BillingPlanDisplayModel, which adds IsCurrentPlan but drops the limit, block mode and
 * notified emails. CustomBillingPlanModel keeps only a limit, a block mode and a price table. An
 * organization's settings hold a plan, a custom plan and a pending plan side by side. Only
 * BillingIdentificationModel has behavior: its constructor copies the address fields from a
 * BillingAddressModel.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Billing;

public class BillingPlanPriceModel
{
    public decimal AdditionalCharges { get; set; }
    public decimal Discount { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; }
    public decimal Price { get; set; }
    public decimal Total { get; set; }
}

public class BillingPlanModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsAvailable { get; set; }
    public bool IsPrepaid { get; set; }
    public bool IsDefaultPlan { get; set; }
    /// <summary>
    /// Price and BillingLimit are nullable decimals, so a plan can leave either one unset.
    /// </summary>
    public decimal? Price { get; set; }
    public decimal? BillingLimit { get; set; }
    public int DisplayOrder { get; set; }
    public BillingBlockModes BlockMode { get; set; }
    public List<TransactionPriceModel> PriceTable { get; set; }
    public List<string> NotifiedEmails { get; set; }
}

public class BillingPlanDisplayModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsAvailable { get; set; }
    public bool IsPrepaid { get; set; }
    public bool IsDefaultPlan { get; set; }
    public decimal? Price { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsCurrentPlan { get; set; }
    public List<TransactionPriceModel> PriceTable { get; set; }
}

public class BillingOrganizationSettingsModel
{
    public BillingPlanModel BillingPlan { get; set; }
    public CustomBillingPlanModel CustomPlan { get; set; }
    public bool IsBillingDisabled { get; set; }
    public bool IsBlocked { get; set; }
    public List<string> NotifiedEmails { get; set; }
    public PendingBillingPlanModel PendingBillingPlan { get; set; }
}

/// <summary>
/// Paging and filter inputs: Limit and Offset as ints, free text in Q, and a nullable IsAvailable
/// that can be omitted.
/// </summary>
public class BillingPlanListParameters
{
    public bool? IsAvailable { get; set; }
    public int Limit { get; set; }
    public int Offset { get; set; }
    public string Q { get; set; }
}

/// <summary>
/// A payment result with bank slip data, a nullable gateway invoice id, a paid flag and
/// InvoicePixModel data.
/// </summary>
public class BillingPlanPaymentResponse
{
    public TicketModel Bankslip { get; set; }
    public Guid? GatewayInvoiceId { get; set; }
    public bool IsPaid { get; set; }
    public InvoicePixModel Pix { get; set; }
}

public class BillingRootSettingsModel
{
    public WebhookSettingsRequest Webhook { get; set; }
}

public class BillingPlanData
{
    public decimal? BillingLimit { get; set; }
    public BillingBlockModes BlockMode { get; set; }
    public string Description { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsAvailable { get; set; }
    public bool IsDefaultPlan { get; set; }
    public bool IsPrepaid { get; set; }
    public string Name { get; set; }
    public List<string> NotifiedEmails { get; set; }
    public decimal? Price { get; set; }
    public List<TransactionPriceModel> PriceTable { get; set; }
}

/// <summary>
/// This request names the plan by a nullable Guid instead of embedding a BillingPlanModel as the
/// settings model does.
/// </summary>
public class BillingOrganizationUpdateSettingsRequest
{
    public Guid? BillingPlanId { get; set; }
    public CustomBillingPlanModel CustomPlan { get; set; }
    public bool IsBillingDisabled { get; set; }
    public bool IsBlocked { get; set; }
    public List<string> NotifiedEmails { get; set; }
}

public class BillingDetailsModel
{
    /// <summary>
    /// Credits are a non-nullable decimal, unlike the plan prices and limits, so they are zero when
    /// never set.
    /// </summary>
    public decimal BillingCredits { get; set; }
    public BillingPlanModel BillingPlan { get; set; }
    public bool CanManage { get; set; }
    public bool CanPayInvoices { get; set; }
    public bool CanViewPaymentInfo { get; set; }
    public CustomBillingPlanModel CustomPlan { get; set; }
    public BillingInformationModel Information { get; set; }
    public bool IsBlocked { get; set; }
    public List<string> NotifiedEmails { get; set; }
    public OrganizationInfoModel Organization { get; set; }
    public PendingBillingPlanModel PendingBillingPlan { get; set; }
    public DateTimeOffset? TrialUntilDate { get; set; }
}

public class BillingPlanUpdateRequest
{
    public Guid BillingPlanId { get; set; }
}

/// <summary>
/// Carries credit card data next to the payment method type and the organization's Guid.
/// </summary>
public class BillingPlanPaymentRequest
{
    public CreditcardPayInvoiceRequest Creditcard { get; set; }
    public Guid OrganizationId { get; set; }
    public PaymentMethodTypes PaymentMethod { get; set; }
}

public class PendingBillingPlanModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public Guid? GatewayInvoiceId { get; set; }
}

/// <summary>
/// This type overrides only the limit, block mode and price table; it has no name, price or
/// availability of its own.
/// </summary>
public class CustomBillingPlanModel
{
    public decimal? BillingLimit { get; set; }
    public BillingBlockModes BlockMode { get; set; }
    public List<TransactionPriceModel> PriceTable { get; set; }
}

public class BillingIntegrationsModel
{
    public WebhookSettingsData Webhook { get; set; }
}

/// <summary>
/// Who is billed (a person or a company, as Type says) and where: the site validates it as a billing address.
/// </summary>
public class BillingIdentificationModel : BillingAddressModel
{
    /// <summary>
    /// Keeps a parameterless form, which declaring the other constructor would otherwise remove.
    /// </summary>
    public BillingIdentificationModel()
    {
    }

    /// <summary>
    /// The identification with the fields of the given address.
    /// </summary>
    public BillingIdentificationModel(BillingInformationTypes type, BillingAddressModel address, IndividualBillingInformationModel individual, CompanyBillingInformationModel company)
    {
        // Type, Individual and Company are taken from the arguments as given, even when they are
        // null.
        Type = type;
        Individual = individual;
        Company = company;
        // A null address leaves every inherited address field at its default. Example: new
        // BillingIdentificationModel(type, null, individual, null) sets Type and Individual, while
        // Address, City, ZipCode and the other address fields stay at their defaults. The copy
        // goes field by field, so a field added to BillingAddressModel is only copied if it is
        // also listed here.
        if (address != null)
        {
            Address = address.Address;
            StreetAddress = address.StreetAddress;
            AddressNumber = address.AddressNumber;
            AdditionalAddressInfo = address.AdditionalAddressInfo;
            Neighborhood = address.Neighborhood;
            CityCode = address.CityCode;
            City = address.City;
            State = address.State;
            ZipCode = address.ZipCode;
        }
    }

    /// <summary>
    /// Company and Individual are separate properties, and the constructor stores whatever pair it
    /// is given without comparing them to Type.
    /// </summary>
    public CompanyBillingInformationModel Company { get; set; }
    public IndividualBillingInformationModel Individual { get; set; }
    public BillingInformationTypes Type { get; set; }
}
