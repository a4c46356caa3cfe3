using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Spa.Engine.Entities
{
	/// <summary>
	/// Represents a user registered in the <b>TAgent Master Table</b>.
	/// </summary>
	public interface IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles> : IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
		where TSubscription : EngineSubscription, ISubscription
		where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
	{
		/// <summary>Subject of the user at the identity provider.</summary>
		[Required, MaxLength(200)]
		public string Subject { get; set; }

		/// <summary>Email address of the user.</summary>
		[MaxLength(200)]
		public string EmailAddress { get; set; }

		/// <summary>Case insensitive, formatted version of <see cref="EmailAddress"/>.</summary>
		[MaxLength(200)]
		public string NormalizedEmailAddress { get; }

		/// <summary>Set during validation, to indicate all subscriptions accessible, while AppSubscriptions only contains the subscriptions for which the user has membership.</summary>
		[NotMapped]
		public List<TSubscriptionAccess> InheritedSubscriptions { get; set; }

		/// <summary>Id of the parent, if any.</summary>
		[NotMapped]
		public Guid? ParentId { get; set; }

		/// <summary>Parent's root roles</summary>
		[NotMapped]
		public IEnumerable<string> ParentRootRoles { get; set; }
	}

}
