using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Melsano.AmpliaRegNg.Site.Entities;


/// <summary>
/// A transaction that was made on an ar-ng server, creating objects on the auditing server.
/// </summary>
public class OrderTransaction : IEntity, IHasId
{
    /// <summary>
    /// The entity type.
    /// </summary>
    public EntityTypes EntityType => EntityTypes.OrderTransaction;

    /// <inheritdoc/>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Guid Id { get; set; }

    /// <summary>
    /// The subscription specifier to which this transition belongs to.
    /// </summary>
    public SubscriptionSpecifier SubscriptionSpecifier => (Order ?? throw new InvalidOperationException("Order is not included")).SubscriptionSpecifier;

    /// <summary>
    /// The id of the order to which this transition is related to.
    /// </summary>
    public Guid OrderId { get; set; }

    /// <summary>
    /// The order to which this transition is related to.
    /// </summary>
    public Order Order { get; set; }

    /// <summary>
    /// The type of transaction.
    /// </summary>
    [NotMapped]
    public OrderTransactionType Type { get; set; }
    /// <summary>
    /// Type is non-nullable, so a code is always written. An unknown stored code fails on load.
    /// </summary>
    [Required]
    [MaxLength(8)]
    public string TypeCode
    {
        get => EnumEncoding.GetCode(Type);
        set => Type = EnumEncoding.GetValue<OrderTransactionType>(value);
    }

    /// <summary>
    /// The subtype of transaction.
    /// </summary>
    [NotMapped]
    public OrderTransactionSubtype Subtype { get; set; }
    /// <summary>
    /// Subtype is non-nullable and is encoded the same way as TypeCode.
    /// </summary>
    [Required]
    [MaxLength(8)]
    public string SubtypeCode
    {
        get => EnumEncoding.GetCode(Subtype);
        set => Subtype = EnumEncoding.GetValue<OrderTransactionSubtype>(value);
    }

    /// <summary>
    /// The date and time at which the transaction happened in the ar-ng server.
    /// </summary>
    [NotMapped]
    public DateTimeOffset Date { get; set; }

    /// <summary>
    /// Stored as UTC. The offset of Date is not kept, and values load with a zero offset.
    /// </summary>
    public DateTime DateUtc
    {
        get => Date.UtcDateTime;
        set => Date = new DateTimeOffset(value, TimeSpan.Zero);
    }

    /// <summary>
    /// The quantity of items, such as certificates, that were part of the transaction.
    /// </summary>
    public int Quantity { get; set; } = 1;
}
