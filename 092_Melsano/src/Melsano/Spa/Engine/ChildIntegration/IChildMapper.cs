using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using System.Collections.Generic;

namespace Melsano.Spa.Engine.ChildIntegration
{
	/// <summary>
	/// Exposes methods to facilitate parent-child integration scenarios.<br/>
	/// <br/>
	/// When switching to a child organization, these methods will be used to convert
	/// the models passed as arguments to be compatible with the child.<br/>
	/// <br/>
	/// They will too be used on the child side to convert the models back to the parent format.
	/// </summary>
	public interface IChildMapper<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles>
		where TSubscriptionModel : EngineSubscriptionModel
		where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>
		where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
	{
		// For parent-side operations:

		/// <summary>Converts the current user's subscription access model to a child side subscription access model.</summary>
		EngineSubscriptionAccessModel<string> GetChildSubscriptionAccessModel(TSubscriptionAccessModel subAccess);

		/// <summary>Converts the current user's subscription model to a child side subscription model.</summary>
		EngineSubscriptionModel GetChildSubscriptionModel(TSubscriptionModel subscription);

		/// <summary>Converts the user model to a child side user model, including the current user's subscription access model.</summary>
		EngineUserModel<EngineSubscriptionAccessModel<string>, string> GetChildUserModel(TUserModel userModel, IEnumerable<TSubscriptionAccessModel> subAccesses);

		// For child-side operations:

		/// <summary>Converts user roles from given user model to the root roles, to be used in policies etc.</summary>
		IEnumerable<string> GetChildRootRoles(IEnumerable<TRootRoles> rootRoles);

		/// <summary>Converts subscription access roles from given user model to be used in policies etc. in the child organization.</summary>
		IEnumerable<string> GetChildRoles(TSubscriptionAccessModel subAccess);

		/// <summary>The namespace of the child user, subscription access, and child role class types.</summary>
		string ChildNamespace { get; }

		/// <summary>Converts the current user's subscription access roles to display them to the user.</summary>
		IEnumerable<string> GetParentRolesToDisplay(TSubscriptionAccessModel subAccess);
	}
}
