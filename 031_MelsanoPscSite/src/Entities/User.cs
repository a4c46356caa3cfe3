/*
 * User agent entity identified by a required subject. It carries an email address whose normalized
 * copy is kept in step with it, a list of devices and a list of pairings, plus unmapped hierarchy
 * data for subscriptions, parent id and ancestor root roles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Psc.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Psc.Site.Entities
{
	public class User : Agent, IUser<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
	{
		private string emailAddress;

		// IAgent
		public override AgentTypes Type => AgentTypes.User;
		public override EntityTypes EntityType => EntityTypes.Subscription;

		[Required]
		[MaxLength(200)]
		public string Subject { get; set; }

		[MaxLength(200)]
		public string EmailAddress
		{
			get => emailAddress;
			set
			{
				emailAddress = value;
				// Setting the email also recomputes its normalized form, and null stays null; the
				// normalized value has a private setter, so from outside the class it changes only
				// here.
				NormalizedEmailAddress = value?.DbNormalize();
			}
		}

		[MaxLength(200)]
		public string NormalizedEmailAddress { get; private set; }


		/// <summary>
		/// This property and the two below are not mapped, so they are never stored and stay null
		/// after loading unless code assigns them.
		/// </summary>
		[NotMapped]
		public List<SubscriptionAccess> InheritedSubscriptions { get; set; }

		[NotMapped]
		public Guid? ParentId { get; set; }
		// The root roles of this user's ancestors
		[NotMapped]
		public IEnumerable<string> ParentRootRoles { get; set; }

		// 1:*
		public List<Device> Devices { get; set; }

		// 1:*
		public List<PairedUser> Pairings { get; set; }
	}
}
