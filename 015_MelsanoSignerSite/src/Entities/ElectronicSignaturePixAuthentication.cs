/*
 * Holds one Pix payment challenge that authenticates a user for an electronic signature, linked to
 * a flow action or a batch. It carries the charge identifiers, the QR code text, the payer details
 * and a count of invalid payments. Status is kept as a string code, and dates are UTC DateTime
 * columns mirrored into unmapped DateTimeOffset properties.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;

public class ElectronicSignaturePixAuthentication
{
    public Guid Id { get; set; }

    public User User { get; set; }

    public Guid UserId { get; set; }

    public FlowAction FlowAction { get; set; }

    public Guid? FlowActionId { get; set; }

    public ElectronicSignatureBatch ElectronicSignatureBatch { get; set; }

    public Guid? ElectronicSignatureBatchId { get; set; }

    [NotMapped]
    public DateTimeOffset ExpirationDate { get; set; }

    public DateTime ExpirationDateUtc
    {
        get => ExpirationDate.UtcDateTime;
        // Treats the stored DateTime as UTC with a zero offset. A value of Local kind makes the
        // DateTimeOffset constructor throw unless the machine's local offset is zero.
        set => ExpirationDate = new DateTimeOffset(value, TimeSpan.Zero);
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

    public int NumberOfInvalidPayments { get; set; }

    [MaxLength(500)]
    public string QrCodeText { get; set; }

    [NotMapped]
    public ElectronicSignaturePixAuthenticationStatus Status { get; set; }

    [Required, MaxLength(4)]
    public string StatusCode
    {
        get => EnumEncoding.GetCode(Status);
        set => Status = EnumEncoding.GetValue<ElectronicSignaturePixAuthenticationStatus>(value);
    }

    [Required, MaxLength(40)]
    public string ChargeId { get; set; }

    [MaxLength(40)]
    public string EndToEndId { get; set; }

    [MaxLength(100)]
    public string PixKey { get; set; }

    [MaxLength(140)]
    public string PayerMessage { get; set; }

    [NotMapped]
    public DateTimeOffset? PaymentDate { get; set; }

    public DateTime? PaymentDateUtc
    {
        get => PaymentDate?.UtcDateTime;
        // Unlike the completion dates of the bio session, a missing payment date is a real null
        // column, so null maps straight to null in both directions.
        set => PaymentDate = value is null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
    }
}
