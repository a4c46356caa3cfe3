/*
 * Binds the engine's subscription-access entity to Subscription and Roles.
 */
using Melsano.Psc.Api;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Psc.Site.Entities
{
	public class SubscriptionAccess : EngineSubscriptionAccess<Subscription, Roles>
	{
	}
}
