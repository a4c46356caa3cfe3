/*
 * An application agent entity that can belong to an optional subscription and can be soft-flagged
 * as deleted.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Psc.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Psc.Site.Entities;

public class Application : Agent,
    IApplication<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
{
    /// <summary>
    /// Its agent kind is Application, but EntityType reports it as an Organization.
    /// </summary>
    public override AgentTypes Type => AgentTypes.Application;

    public override EntityTypes EntityType => EntityTypes.Organization;

    public Guid? SubscriptionId { get; set; }
    public Subscription Subscription { get; set; }

    [NotMapped]
    public SubscriptionSpecifier SubscriptionSpecifier
    {
        // Only the nullable SubscriptionId is stored. The specifier is converted from it on each
        // read and written back into it on each set.
        get { return SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId); }
        set { SubscriptionId = value.DbSubscriptionId; }
    }

    public bool IsDeleted { get; set; }

    public string GrantAppId { get; set; }
}
