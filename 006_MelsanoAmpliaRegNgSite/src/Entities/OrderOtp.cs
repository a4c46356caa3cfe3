using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Melsano.AmpliaRegNg.Site.Entities;


/// <summary>
/// Id is not database-generated, so it must be assigned before the entity is inserted.
/// </summary>
public class OrderOtp
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Guid Id { get; set; }

    /// <summary>
    /// Concurrency token. Saving an OTP that was changed elsewhere after it was loaded fails with
    /// DbUpdateConcurrencyException.
    /// </summary>
    [Required]
    [Timestamp]
    public byte[] RowVersion { get; set; }

    public Guid OrderId { get; set; }
    public Order Order { get; set; }

    /// <summary>
    /// A hash of the one-time password.
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string Hash { get; set; }

    /// <summary>
    /// The (normalized) destination for the OTP.
    /// For e-mail otps, this will be the e-mail address specified by the holder.
    /// For SMS otps, this will be the E.164 phone number that is to receive the SMS.
    /// </summary>
    [MaxLength(200)]
    public string NormalizedDestination { get; set; }

    /// <summary>
    /// The name of the sender for this OTP.
    /// For E-mail messages, this would be the E-mail that was used to send the OTP.
    /// For SMS messages, it will be the sender's identifier in the SMS gateway.
    /// </summary>
    [Required]
    [MaxLength(32)]
    public string SenderName { get; set; }

    [NotMapped]
    public OtpPurposes Purpose { get; set; }

    /// <summary>
    /// Purpose is non-nullable, so this code is always written. Loading a code that is not an
    /// OtpPurposes code fails in EnumEncoding.GetValue.
    /// </summary>
    [Required]
    [MaxLength(3)]
    public string PurposeCode
    {
        get => EnumEncoding.GetCode(Purpose);
        set => Purpose = EnumEncoding.GetValue<OtpPurposes>(value);
    }

    [NotMapped]
    public OtpDeliveryMethods DeliveryMethod { get; set; }

    [Required]
    [MaxLength(2)]
    public string DeliveryMethodCode
    {
        get => EnumEncoding.GetCode(DeliveryMethod);
        set => DeliveryMethod = EnumEncoding.GetValue<OtpDeliveryMethods>(value);
    }

    [Required]
    [MaxLength(100)]
    public string MessageId { get; set; }

    [NotMapped]
    public DateTimeOffset DateCreated { get; set; }

    public DateTime DateCreatedUtc
    {
        get => DateCreated.UtcDateTime;
        set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? DateSent { get; set; }

    /// <summary>
    /// The column is non-nullable. An unsent OTP is stored as default(DateTime) and read back as
    /// null, so a real DateTime.MinValue cannot be told apart from "not sent".
    /// </summary>
    public DateTime DateSentUtc
    {
        get => DateSent?.UtcDateTime ?? default;
        set => DateSent = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? DateSucceeded { get; set; }

    /// <summary>
    /// Same sentinel scheme as DateSentUtc: default(DateTime) in the column means DateSucceeded is
    /// null.
    /// </summary>
    public DateTime DateSucceededUtc
    {
        get => DateSucceeded?.UtcDateTime ?? default;
        set => DateSucceeded = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero);
    }
}
