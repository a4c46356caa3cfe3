/*
 * Binds the engine's generic subscription-access entity to this site's Subscription type and Roles
 * enum, adding nothing.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Amplia.Site.Entities
{
    public class SubscriptionAccess
        : Melsano.Spa.Engine.Entities.EngineSubscriptionAccess<Subscription, Roles>
    {
    }
}
