/*
 * Mirrors one invoice as issued by a payment gateway, attached to an internal Invoice by its
 * integer key and optionally to a billing plan. Status and gateway type are stored as string
 * codes. The creation, update, conclusion, fetch and refund times are UTC DateTime columns wrapped
 * by unmapped DateTimeOffset properties. Monetary amounts are decimals, and payment artifacts such
 * as the bank slip and the Pix QR image are kept as storage ids with their MIME types.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;

public class GatewayInvoice
{
    public Guid Id { get; set; }

    [NotMapped]
    public GatewayInvoiceStatus Status { get; set; }

    [Required, MaxLength(14)]
    public string StatusCode
    {
        get => EnumEncoding.GetCode(Status);
        set => Status = EnumEncoding.GetValue<GatewayInvoiceStatus>(value);
    }

    [NotMapped]
    public PaymentGatewayTypes PaymentGateway { get; set; }

    [Required, MaxLength(10)]
    public string PaymentGatewayCode
    {
        get => EnumEncoding.GetCode(PaymentGateway);
        set => PaymentGateway = EnumEncoding.GetValue<PaymentGatewayTypes>(value);
    }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    public DateTime CreationDateUtc
    {
        get => CreationDate.UtcDateTime;
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset UpdateDate { get; set; }

    public DateTime UpdateDateUtc
    {
        get => UpdateDate.UtcDateTime;
        set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? ConclusionDate { get; set; }

    public DateTime? ConclusionDateUtc
    {
        get => ConclusionDate?.UtcDateTime;
        // A null conclusion date stays null in the column; any other value is taken as UTC with a
        // zero offset.
        set => ConclusionDate = value is null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? FetchDate { get; set; }

    public DateTime? FetchDateUtc
    {
        get => FetchDate?.UtcDateTime;
        set => FetchDate = value is null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
    }

    /// <summary>
    /// Unlike the other dates, the due date is a plain DateTime with no DateTimeOffset wrapper, so
    /// no UTC conversion is applied to it.
    /// </summary>
    public DateTime DueDate { get; set; }

    [Required, MaxLength(64)]
    public string GatewayInvoiceKey { get; set; }

    [Required, MaxLength(64)]
    public string GatewayAccountKey { get; set; }

    [MaxLength(64)]
    public string BankSlipDigitableLine { get; set; }

    [MaxLength(200)]
    public string BankSlipStorageId { get; set; }

    [MaxLength(50)]
    public string BankSlipMimeType { get; set; }

    [MaxLength(200)]
    public string PixQrStorageId { get; set; }

    [MaxLength(50)]
    public string PixQrMimeType { get; set; }

    /// <summary>
    /// MaxLength without a length sets no specific bound, so EF Core maps the column to the
    /// provider's maximum size.
    /// </summary>
    [MaxLength]
    public string PixText { get; set; }

    public decimal TaxValue { get; set; }

    public decimal TotalRefunded { get; set; }

    public decimal Value { get; set; }

    public decimal Discount { get; set; }

    public decimal AdditionalCharges { get; set; }

    public int InvoiceId { get; set; }

    public Invoice Invoice { get; set; }

    [NotMapped]
    public DateTimeOffset? RefundDate { get; set; }

    public DateTime? RefundDateUtc
    {
        get => RefundDate?.UtcDateTime;
        set => RefundDate = value is null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
    }

    public Guid? BillingPlanId { get; set; }

    public BillingPlan BillingPlan { get; set; }
}
