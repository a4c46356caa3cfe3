using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Melsano.AmpliaRegNg.Site.Entities;


/// <summary>
/// A transition in the status of an order.
/// </summary>
public class OrderStatusTransition : IEntity, IHasId
{
    /// <summary>
    /// The entity type.
    /// </summary>
    public EntityTypes EntityType => EntityTypes.OrderStatusTransition;

    /// <inheritdoc/>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Guid Id { get; set; }

    /// <summary>
    /// The subscription specifier to which this transition belongs to.
    /// </summary>
    public SubscriptionSpecifier SubscriptionSpecifier => (Order ?? throw new InvalidOperationException("Order is not included")).SubscriptionSpecifier;

    /// <summary>
    /// The id of the agent that created the order to which this transition is related.
    /// If the order is external this will contain the id of the partner agent responsible for the order and
    /// <see cref="AgentId"/> will refer to the actual agent.
    /// </summary>
    public Guid? OrderCreatorId { get; set; }

    /// <summary>
    /// The agent that created the order to which this transition is related.
    /// </summary>
    public Agent OrderCreator { get; set; }

    /// <summary>
    /// The id of the order to which this transition is related to.
    /// </summary>
    public Guid OrderId { get; set; }

    /// <summary>
    /// The order to which this transition is related to.
    /// </summary>
    public Order Order { get; set; }

    /// <summary>
    /// The previous status of the order.
    /// </summary>
    [NotMapped]
    public OrderStatus? PreviousStatus { get; set; }

    /// <summary>
    /// Both null and an empty string load as no previous status.
    /// </summary>
    [MaxLength(10)]
    public string PreviousStatusCode
    {
        get => PreviousStatus == null ? null : EnumEncoding.GetCode(PreviousStatus.Value);
        set => PreviousStatus = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<OrderStatus>(value);
    }

    /// <summary>
    /// The status of the order in this transition.
    /// </summary>
    [NotMapped]
    public OrderStatus Status { get; set; }
    /// <summary>
    /// Status is non-nullable, so a code is always written, and a null or unknown code cannot be
    /// loaded.
    /// </summary>
    [Required]
    [MaxLength(10)]
    public string StatusCode
    {
        get => EnumEncoding.GetCode(Status);
        set => Status = EnumEncoding.GetValue<OrderStatus>(value);
    }

    /// <summary>
    /// The id of the agent that validated the order.
    /// </summary>
    public Guid? ValidationAgentId { get; set; }

    /// <summary>
    /// The agent that validated the order.
    /// </summary>
    public User ValidationAgent { get; set; }

    /// <summary>
    /// The id of the agent that confirmed the identities of the order.
    /// </summary>
    public Guid? ConfirmationAgentId { get; set; }

    /// <summary>
    /// The agent that confirmed the identities of the order.
    /// </summary>
    public User ConfirmationAgent { get; set; }

    /// <summary>
    /// The id of the affected agent.
    /// None for approval status transitions.
    /// For pendency and decline this will be the id of the recipient of the notification.
    /// For revocation this will be the NaturalPerson id of the holder's onwer's agent.
    /// </summary>
    public Guid? AgentId { get; set; }

    /// <summary>
    /// The affected agent.
    /// </summary>
    public Agent Agent { get; set; }

    /// <summary>
    /// The local date and time of the transition.
    /// </summary>
    [NotMapped]
    public DateTimeOffset Date { get; set; }

    /// <summary>
    /// Stored as UTC. The local offset of Date is lost, and values read back carry a zero offset.
    /// </summary>
    public DateTime DateUtc
    {
        get => Date.UtcDateTime;
        set => Date = new DateTimeOffset(value, TimeSpan.Zero);
    }

    /// <summary>
    /// The description of this transition provided by the agent.
    /// </summary>
    [MaxLength(500)]
    public string Description { get; set; }

    /// <summary>
    /// The pendency reason used on Pendency operations.
    /// </summary>
    [NotMapped]
    public OrderPendencyReasons? PendencyReason { get; set; }

    /// <summary>
    /// Only null means "no reason" here. Unlike PreviousStatusCode, an empty string is passed on to
    /// EnumEncoding.GetValue.
    /// </summary>
    [MaxLength(10)]
    public string PendencyReasonCode
    {
        get => PendencyReason == null ? null : EnumEncoding.GetCode(PendencyReason.Value);
        set => PendencyReason = value == null ? null : EnumEncoding.GetValue<OrderPendencyReasons>(value);
    }

    /// <summary>
    /// The decline reason used on Decline operations.
    /// </summary>
    [NotMapped]
    public OrderDeclineReasons? DeclineReason { get; set; }

    /// <summary>
    /// Only null means "no reason". An empty string is passed on to EnumEncoding.GetValue.
    /// </summary>
    [MaxLength(10)]
    public string DeclineReasonCode
    {
        get => DeclineReason == null ? null : EnumEncoding.GetCode(DeclineReason.Value);
        set => DeclineReason = value == null ? null : EnumEncoding.GetValue<OrderDeclineReasons>(value);
    }

    /// <summary>
    /// The revocation reason used on revocation operations.
    /// </summary>
    [NotMapped]
    public OrderRevocationReasons? RevocationReason { get; set; }

    /// <summary>
    /// Only null means "no reason". An empty string is passed on to EnumEncoding.GetValue.
    /// </summary>
    [MaxLength(10)]
    public string RevocationReasonCode
    {
        get => RevocationReason == null ? null : EnumEncoding.GetCode(RevocationReason.Value);
        set => RevocationReason = value == null ? null : EnumEncoding.GetValue<OrderRevocationReasons>(value);
    }

    /// <summary>
    /// Limited to 50 characters, much shorter than the 500 allowed for Description.
    /// </summary>
    [MaxLength(50)]
    public string ReasonDesc { get; set; }
}
