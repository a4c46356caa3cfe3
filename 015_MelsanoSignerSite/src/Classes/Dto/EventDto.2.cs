using Melsano.Signer.Api;
using System;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Event data response structure.
/// <br/>
/// This type is documented in ApiSpecification.
/// </summary>
public class EventDto
{
    /// <summary>
    /// Gets or sets the Id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the Date
    /// </summary>
    public DateTimeOffset Date { get; set; }

    /// <summary>
    /// Gets or sets the event type
    /// </summary>
    public EventTypes Type { get; set; }

    /// <summary>
    /// Gets or sets the "EntityId"
    /// </summary>
    public Guid? EntityId { get; set; }

    /// <summary>
    /// Gets or sets the entity type
    /// </summary>
    public EntityTypes EntityType { get; set; }

    /// <summary>
    /// Gets or sets the agent id
    /// </summary>
    public Guid? AgentId { get; set; }

    /// <summary>
    /// Gets or sets the agent name
    /// </summary>
    public string? AgentName { get; set; }

    /// <summary>
    /// Gets or sets the subscription Id
    /// </summary>
    public Guid? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the subscription name
    /// </summary>
    public string? SubscriptionName { get; set; }

    /// <summary>
    /// Gets or sets the event details
    /// </summary>
    public string? Details { get; set; }
}
