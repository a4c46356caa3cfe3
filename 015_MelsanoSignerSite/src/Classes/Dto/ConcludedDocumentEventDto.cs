using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// An event of a concluded document with its agent and organization names (report).
/// </summary>
public class ConcludedDocumentEventDto
{
    public int Id { get; set; }
    public Guid? AgentId { get; set; }
    public string AgentName { get; set; }
    public string AgentSocialName { get; set; }
    public Guid EntityId { get; set; }
    public EntityTypes EntityType { get; set; }
    public Guid? SubscriptionId { get; set; }
    public string SubscriptionName { get; set; }
    public string Details { get; set; }
    public DateTimeOffset Date { get; set; }
    public EventTypes Type { get; set; }
}
