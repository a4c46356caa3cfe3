using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Spa.Engine.Entities
{
	/// <summary>
	/// Represents an agent registered in the <b>TAgent Master Table</b>.
	/// </summary>
	public interface IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
		where TSubscription : EngineSubscription, ISubscription
		where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
	{
		/// <summary>Unique identity of the agent. Also used as a subject when authenticating users with external identity providers.</summary>
		[Key]
		public Guid Id { get; set; }

		/// <summary>Unique name of the agent. If not fixed, it'll be changed to match the subject of the user upon successful authentication.</summary>
		[Required, MaxLength(200)]
		public string Name { get; set; }

		/// <summary>Case insensitive, formatted version of <see cref="Name"/>.</summary>
		[MaxLength(200)]
		public string NormalizedName { get; }

		/// <summary>Instead of EntityType, this property indicates whether the entity is a user or an application.</summary>
		[NotMapped]
		public AgentTypes Type { get; }

		/// <summary>Backend type of the entity. Indicates whether the entity is a user or an application.</summary>
		[NotMapped]
		public TEntityTypes EntityType { get; }

		/// <summary>Subscriptions associated with the agent.</summary>
		public List<TSubscriptionAccess> AppSubscriptions { get; set; }

		/// <summary>Root roles the agent has in its own subscriptions, the main agent has all root roles.</summary>
		[NotMapped]
		public IEnumerable<TRootRoles> RootRoles { get; set; }

		/// <summary>Set during validation, to indicate the inherited root roles only.</summary>
		[NotMapped]
		public IEnumerable<TRootRoles> InheritedRootRoles { get; set; }

		/// <summary>Set during validation, this is an aggregated list of RootRoles and InheritedRootRoles.</summary>
		[NotMapped]
		public IEnumerable<TRootRoles> AllRootRoles { get; }

		/// <summary>Flags indicating the root roles associated with this agent.</summary>
		public int RootRoleFlags { get; set; }

		/// <summary>Lock status: if true, user cannot sign in, access tokens are voided.</summary>
		public bool IsLocked { get; set; }
	}

	/// <summary>
	/// Represents an application registered in the <b>TAgent Master Table</b>.
	/// </summary>
	public interface IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles> : IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
		where TSubscription : EngineSubscription, ISubscription
		where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
	{
		/// <summary>The organization that owns the application. Null if the application is associated with an identity provider instead.</summary>
		public Guid? SubscriptionId { get; set; }

		/// <summary>The organization that owns the application.</summary>
		public TSubscription Subscription { get; set; }

		/// <summary>Specifies the subscription of the application.</summary>
		[NotMapped]
		public SubscriptionSpecifier SubscriptionSpecifier { get; set; }

		/// <summary>If true, this agent and all related entitilement and membership entities have been deleted.</summary>
		public bool IsDeleted { get; set; }

		/// <summary>Application id used in grants.</summary>
		public string GrantAppId { get; set; }
	}

}
