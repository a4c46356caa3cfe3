/*
 * Application agent entity: an agent tied to an optional subscription, carrying a soft-delete flag
 * and a GrantAppId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Melsano.Amplia.Api;

namespace Melsano.Amplia.Site.Entities
{
	public class Application : Agent, IApplication<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
	{
		public override AgentTypes Type => AgentTypes.Application;

		public override EntityTypes EntityType => EntityTypes.Application;

		public Guid? SubscriptionId { get; set; }
		public Subscription Subscription { get; set; }

		/// <summary>
		/// Only SubscriptionId is stored. This property converts to and from it through
		/// SubscriptionSpecifier, so a null Id round-trips through FromDbSubscriptionId.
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
}
