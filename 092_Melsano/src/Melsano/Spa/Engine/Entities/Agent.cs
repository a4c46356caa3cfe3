/*
 * Abstract entity base whose Name setter keeps NormalizedName in step. Its root roles are stored
 * as one integer bit mask and exposed as a sequence of enum values for reading and writing.
 */
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Melsano.Spa.Engine.Entities
{
	/// <summary>
	/// Base of the sites' agents (users and applications) in the <b>TAgent Master Table</b>. Root roles are
	/// kept in <see cref="RootRoleFlags"/>, one bit per role value.
	/// </summary>
	public abstract class Agent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles> : IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
		where TSubscription : EngineSubscription, ISubscription
		where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
	{
		private string name;

		[Key]
		public Guid Id { get; set; }

		[Required, MaxLength(200)]
		public string Name
		{
			get => name;
			set
			{
				name = value;
				// Every assignment of Name recomputes NormalizedName, and NormalizedName has no
				// public setter, so the two cannot drift apart.
				NormalizedName = value.DbNormalize();
			}
		}

		[MaxLength(200)]
		public string NormalizedName { get; private set; }

		[NotMapped]
		public abstract AgentTypes Type { get; }

		[NotMapped]
		public abstract TEntityTypes EntityType { get; }

		public List<TSubscriptionAccess> AppSubscriptions { get; set; } = new();

		[NotMapped]
		public IEnumerable<TRootRoles> RootRoles
		{
			// A role is listed when the bit at its integer value is set. For example, roles 0 and
			// 2 give flags 1 | 4 = 5. C# masks the shift count, so a value of 32 or more wraps
			// onto a low bit.
			get => Enum.GetValues(typeof(TRootRoles)).Cast<TRootRoles>().Distinct().Where(r => (RootRoleFlags & (1 << Convert.ToInt32(r))) != 0).ToList();
			// Setting the roles replaces the whole mask; null or empty sets it to 0.
			set => RootRoleFlags = (value ?? []).Aggregate(0, (flags, r) => flags | (1 << Convert.ToInt32(r)));
		}

		[NotMapped]
		public IEnumerable<TRootRoles> InheritedRootRoles { get; set; } = [];

		[NotMapped]
		public IEnumerable<TRootRoles> AllRootRoles => RootRoles.Union(InheritedRootRoles ?? []).ToList();

		public int RootRoleFlags { get; set; }

		public bool IsLocked { get; set; }
	}
}
