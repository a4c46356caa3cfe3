/*
 * Binds the engine's generic subscription access to this site's Subscription and Roles.
 */
namespace Melsano.Signer.Site.Entities;

using Melsano.Signer.Api;
using Melsano.Spa.Engine.Entities;

public class SubscriptionAccess : EngineSubscriptionAccess<Subscription, Roles>
{
}
