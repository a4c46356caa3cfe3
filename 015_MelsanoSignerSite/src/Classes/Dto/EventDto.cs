/*
 * One recorded event: when it happened, its type, the entity it concerns, the agent who acted, the
 * related subscription and free-text details.
 */
using System;

namespace Melsano.Signer.Site.Classes.Dto;

using Api = Melsano.Signer.Api;

public class EventDto
{
    public int Id { get; set; }
    public DateTimeOffset Date { get; set; }
    public Api.EventTypes Type { get; set; }
    public Guid? EntityId { get; set; }
    public Api.EntityTypes EntityType { get; set; }
    public Guid? AgentId { get; set; }
    public string AgentName { get; set; }
    public string AgentSocialName { get; set; }
    public Guid? SubscriptionId { get; set; }
    public string SubscriptionName { get; set; }
    public string Details { get; set; }
}
