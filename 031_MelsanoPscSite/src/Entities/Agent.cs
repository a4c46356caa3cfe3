/*
 * Abstract agent entity that binds the engine's generic agent base to this site's subscription,
 * access, entity-type and role types.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Psc.Api;

namespace Melsano.Psc.Site.Entities;

public abstract class Agent
    : Melsano.Spa.Engine.Entities.Agent<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles> {

    protected Agent() : base() { }
}
