using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Monthly invoice of a subscription, keyed by Month and Year, with per-transaction totals,
/// payments, receipts and gateway invoices.
/// </summary>
public class Invoice
{  
    #region Data
    public int Id { get; set; }
    [Range(1, 12)]
    public int Month { get; set; }
    public int Year { get; set; }

    [NotMapped]
    public InvoiceStatus Status { get; set;}
    [Required]
    [MaxLength(6)]
    public string StatusCode 
    { 
        // Only StatusCode is persisted; Status is held in memory and kept in step through this
        // encoding, so an unknown stored code fails on read.
        get => EnumEncoding.GetCode(Status);
        set => Status = EnumEncoding.GetValue<InvoiceStatus>(value);     
    }

    public Guid SubscriptionId { get; set; }
    public Subscription Subscription { get; set; }

    public decimal Value { get; set; }
    public decimal UsedBillingCredits { get; set; }
    public decimal NextInvoiceAdditionalCharges { get; set; }

    [MaxLength(200)]
    public string DetailsJsonStorageId { get; set; }

    public List<InvoiceTotal> InvoiceTotals { get; set; }

    #endregion

    [MaxLength(200)]
    public string CloseInvoiceJobId { get; set; }

    public List<Payment> Payments { get; set; }
    public decimal TotalPaid { get; set; }
    public decimal LastAmountPaidForPlan { get; set; }

    public List<GatewayInvoice> GatewayInvoices { get; set; }

    /// <summary>
    /// Use this field (through SelectedPaymentMethodCode) to indicate that the next time payment information is attempted to be sent to the gateway it should receive the value of this field. 
    /// It is useful when it is necessary to force the system to use a specific payment method.
    /// </summary>
    [NotMapped]
    public PaymentMethodTypes? SelectedPaymentMethod { get; set; }
    /// <summary>
    /// Use this field to indicate that the next time payment information is attempted to be sent to the gateway it should receive the value of this field. 
    /// It is useful when it is necessary to force the system to use a specific payment method.
    /// </summary>
    [MaxLength(11)]
    public string SelectedPaymentMethodCode
    {
        // A null SelectedPaymentMethod is stored as a null code, so no method is forced.
        get => SelectedPaymentMethod.HasValue ? EnumEncoding.GetCode(SelectedPaymentMethod.Value) : null;
        // Both null and empty strings map back to no selected method.
        set => SelectedPaymentMethod = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<PaymentMethodTypes>(value);
    }
    /// <summary>
    /// Due date for payment of the invoice
    /// </summary>
    public DateTime? DueDate { get; set;}

    public List<Receipt> Receipts { get; set; }

    [NotMapped]
    public SubscriptionSpecifier SubscriptionSpecifier
    {
        // Built fresh on each read from SubscriptionId, so it always follows the current key.
        get => new SubscriptionSpecifier(SubscriptionId);
    }

    [MaxLength(200)]
    public string ChargeInvoiceJobId { get; set; }

    public Invoice()
    {
        // Only InvoiceTotals is created here; Payments, Receipts and GatewayInvoices stay null
        // until loaded or assigned.
        InvoiceTotals = new List<InvoiceTotal>();
    }
}
