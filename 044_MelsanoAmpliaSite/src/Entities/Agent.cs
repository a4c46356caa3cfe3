/*
 * Abstract base for agents that adds an optional default CA and an optional default template, each
 * stored as an Id beside its navigation property.
 */
using Melsano.Amplia.Api;
using System;

namespace Melsano.Amplia.Site.Entities
{
	public abstract class Agent : Spa.Engine.Entities.Agent<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
	{
		// Default Ids are here for performance
		public Guid? DefaultCAId { get; set; }
		public CA DefaultCA { get; set; }
		public Guid? DefaultTemplateId { get; set; }
		public Template DefaultTemplate { get; set; }
	}
}
