/*
 * Maps an API client as a kind of agent, optionally tied to one subscription through
 * SubscriptionId. It also exposes that link as the engine's SubscriptionSpecifier type.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// An API client of an organization (or of the instance, without a subscription).
/// </summary>
public class Application : Agent, IApplication<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
{
    public override AgentTypes Type => AgentTypes.Application;

    public override EntityTypes EntityType => EntityTypes.Application;

    public Guid? SubscriptionId { get; set; }
    public Subscription Subscription { get; set; }

    /// <summary>
    /// Has no column of its own. The getter builds a specifier from SubscriptionId on each read,
    /// and the setter writes back only the specifier's DbSubscriptionId.
    /// </summary>
    [NotMapped]
    public SubscriptionSpecifier SubscriptionSpecifier
    {
        get => SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId);
        set => SubscriptionId = value.DbSubscriptionId;
    }

    public bool IsDeleted { get; set; }

    public string GrantAppId { get; set; }
}
