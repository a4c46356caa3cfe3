using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Payment made against an invoice, with its method, currency and gateway result code.
/// </summary>
public class Payment
{

    public Guid Id { get; set; }

    /// <summary>
    /// Value (in BRL) paid.
    /// </summary>
    public decimal Value { get; set; }

    /// <summary>
    /// Local date and time when this payment occurred.
    /// </summary>
    [NotMapped]
    public DateTimeOffset Date { get; set; }
    /// <summary>
    /// Date when this payment occurred in UTC.
    /// </summary>
    public DateTime DateUtc
    {
        // Only DateUtc is persisted; Date reloads with a zero offset.
        get => Date.UtcDateTime;
        set => Date = new DateTimeOffset(value, TimeSpan.Zero);
    }

    /// <summary>
    /// Payment method used for this payment.
    /// </summary>
    [NotMapped]
    public PaymentMethodTypes PaymentMethod { get; set; }

    /// <summary>
    /// Payment method used for this payment.
    /// </summary>
    [Required]
    [MaxLength(11)]
    public string PaymentMethodCode
    {
        // Only PaymentMethodCode is persisted; PaymentMethod is rebuilt from it.
        get => EnumEncoding.GetCode(PaymentMethod);
        set => PaymentMethod = EnumEncoding.GetValue<PaymentMethodTypes>(value);
    }

    /// <summary>
    /// Currency used for the payment.
    /// </summary>
    [NotMapped]
    public CurrencyTypes Currency { get; set; }

    /// <summary>
    /// Payment currency.
    /// </summary>
    [Required]
    [MaxLength(3)]
    public string CurrencyCode
    {
        // Only CurrencyCode is persisted; Currency is rebuilt from it.
        get => EnumEncoding.GetCode(Currency);
        set => Currency = EnumEncoding.GetValue<CurrencyTypes>(value);
    }

    public int InvoiceId { get; set; }
    public Invoice Invoice { get; set; }

    /// <summary>
    /// LR code returned by the gateway in the payment impl (can be empty in boleto and pix). If this code is not 0 (AUTHORIZED), the payment was refused. Check convention in qipcash.
    /// </summary>
    [MaxLength(3)]
    public string LrCode  { get; set; }

    /// <summary>
    /// True if payment is confirmed, and not just pending (like boleto and pix may be). False if payment is denied/aborted/not working.
    /// </summary>
    [NotMapped]
    public bool IsValid
    {
        get
        {
            // A null or empty LrCode counts as valid, while a non-numeric code such as "ABC"
            // counts as invalid.
            if (!int.TryParse(LrCode, out int lr))
                return string.IsNullOrEmpty(LrCode);
            // Only a numeric code of zero is valid, so "00" is valid and "05" is not.
            return lr == 0;
        }
    }

    /// <summary>
    /// Formatted number of the credit card used (**** **** **** 1234).
    /// </summary>
    [MaxLength(20)]
    public string CreditcardDisplayNumber { get; set; }

    /// <summary>
    /// Brand of the credit card used
    /// </summary>
    [NotMapped]
    public CreditcardBrandTypes? CreditcardBrand { get; set; }
    [MaxLength(11)]
    public string CreditcardBrandCode
    {
        get => CreditcardBrand.HasValue ? EnumEncoding.GetCode(CreditcardBrand.Value) : null;
        set
        {
            // Only null clears the brand; an empty string is passed to the decoder.
            if (value != null)
                CreditcardBrand = EnumEncoding.GetValue<CreditcardBrandTypes>(value);
            else
                CreditcardBrand = null;
        }
    }
}
