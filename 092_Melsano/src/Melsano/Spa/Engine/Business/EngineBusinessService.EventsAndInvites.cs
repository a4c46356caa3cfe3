/*
 * Reads audit events and invites for a partial business service, and runs the invite lifecycle:
 * create, send, update, delete, fulfill and claim. Most reads narrow their results to the
 * request's subscription when RequestSubscription has a value, and otherwise span all
 * subscriptions. Invite writes first validate roles and authorization data, then queue an audit
 * event, and finish with a single SaveChangesAsync so the entity change and its event are stored
 * together. Fulfilling an invite copies its roles onto an agent, either as root roles or as a
 * per-subscription access entry. Subscription lookups and two empty override hooks close the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Api.Invites;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;

namespace Melsano.Spa.Engine.Business;

public partial class EngineBusinessService<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TMailFormatter, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
{
	/// <summary>
	/// Returns a page of events whose actor is the given agent, matched on AgentId. For example,
	/// Offset 20 and Limit 10 with 45 matching rows return rows 21 to 30, together with a count of
	/// 45.
	/// </summary>
	public virtual async Task<PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>> GetAgentActionsAsync(TAgent agent, PaginatedSearchParams searchParams)
	{
		IQueryable<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>> queryable = EntitiesRepository.Events.Where(e => e.AgentId == agent.Id);
		if (RequestSubscription.HasValue)
		{
			queryable = queryable.Where(e => e.SubscriptionId == RequestSubscription.Value.DbSubscriptionId);
		}
		// Ordering by Id before Skip and Take keeps page boundaries stable between requests.
		queryable = queryable.OrderBy(e => e.Id, searchParams.Order);
		// The count runs on the filtered but unpaged query, so it reports the total across all
		// pages.
		int count = await queryable.CountAsync();
		return new PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>((from i in await queryable.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync()
				select ModelConverter.ToModel(i)), count);
	}

	/// <summary>
	/// Matches events whose subject is the user (EntityTypeCode plus EntityId), unlike
	/// GetAgentActionsAsync, which matches the actor. The result is not paged.
	/// </summary>
	public virtual async Task<List<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>>> GetUserEventsAsync(TUser user)
	{
		// Events store the entity type as an encoded code string, so the common User type is
		// mapped into TEntityTypes and then encoded for the comparison.
		string entityTypeCode = EnumEncoding.GetCode(EnumConversion.TransformEnum<CommonEntityTypes, TEntityTypes>(CommonEntityTypes.User));
		IQueryable<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>> query = EntitiesRepository.Events.Where(e => e.EntityTypeCode == entityTypeCode && e.EntityId == user.Id);
		if (RequestSubscription.HasValue)
		{
			query = query.Where(e => e.SubscriptionId == RequestSubscription.Value.DbSubscriptionId);
		}
		return await query.ToListAsync();
	}

	/// <summary>
	/// Goes through GetEntityEventsAsync, which applies no subscription filter, so events from
	/// every subscription are returned.
	/// </summary>
	public virtual Task<List<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>>> GetApplicationEventsAsync(TApplication app)
	{
		return GetEntityEventsAsync(EnumConversion.TransformEnum<CommonEntityTypes, TEntityTypes>(CommonEntityTypes.Application), app.Id);
	}

	protected virtual async Task<List<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>>> GetEntityEventsAsync(TEntityTypes entityType, Guid id)
	{
		string entityTypeCode = EnumEncoding.GetCode(entityType);
		return await EntitiesRepository.Events.Where(e => e.EntityTypeCode == entityTypeCode && e.EntityId == id).ToListAsync();
	}

	public virtual async Task<List<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>>> GetInvitesAsync()
	{
		IQueryable<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>> query = EntitiesRepository.Invites;
		if (RequestSubscription.HasValue)
		{
			query = query.Where((Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> i) => i.SubscriptionId == RequestSubscription.Value.DbSubscriptionId);
		}
		return await query.ToListAsync();
	}

	/// <summary>
	/// Throws ItemNotFound instead of returning null, so callers can use the result without a null
	/// check.
	/// </summary>
	public virtual async Task<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>> GetInviteAsync(Guid id)
	{
		Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite = await EntitiesRepository.GetInviteAsync(id);
		if (invite == null)
		{
			throw new ApiException<TErrorCodes>(EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.ItemNotFound), $"Invite not found: {id}");
		}
		return invite;
	}

	/// <summary>
	/// EnsureSubscriptionSpecified runs first because the later steps read
	/// RequestSubscription.Value. The invite records the current Agent as its creator and receives
	/// a freshly generated claim code.
	/// </summary>
	public virtual async Task<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>> CreateInviteAsync(CreateInviteRequest<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> request)
	{
		EnsureSubscriptionSpecified();
		EnsureAuthorizationDataIsValid(request.InviteAuthorizationData.AuthorizationData);
		ValidateInviteRoles(request.InviteAuthorizationData, RequestSubscription.Value);
		Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite = new Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
		{
			Id = Guid.NewGuid(),
			SubscriptionId = RequestSubscription.Value.DbSubscriptionId,
			AgentId = Agent.Id,
			EmailAddress = request.EmailAddress,
			ClaimCode = ClaimCode.Generate(),
			InviteAuthorizationData = request.InviteAuthorizationData
		};
		EntitiesRepository.AddEntity(invite);
		// The event is queued before the save, so the invite and its InviteCreated event are
		// written in the same SaveChangesAsync.
		AddEvent(EnumConversion.TransformEnum<CommonEventTypes, TEventTypes>(CommonEventTypes.InviteCreated), invite, "EmailAddress: " + request.EmailAddress + ", Roles: " + GetInviteRolesStr(request.InviteAuthorizationData, RequestSubscription.Value));
		await EntitiesRepository.SaveChangesAsync();
		return invite;
	}

	/// <summary>
	/// Persists nothing. It throws EmailSendingDisabled before any lookup when email is off.
	/// </summary>
	public virtual async Task SendInviteAsync(Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite)
	{
		if (!EmailConfig.Value.Enabled)
		{
			throw new ApiException<TErrorCodes>(EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.EmailSendingDisabled), "Email sending is currently disabled");
		}
		string subscriptionName = null;
		// Root invites have no subscription, so subscriptionName stays null when passed to the
		// formatter.
		if (!invite.SubscriptionSpecifier.IsRoot)
		{
			// For a non-root invite, SubscriptionId is expected to hold a value; the name comes
			// from the subscription cache, not the repository.
			subscriptionName = (await SubscriptionCache.GetAsync(invite.SubscriptionId.Value)).Name;
		}
		string body = MailFormatter.FormatInvite(invite, subscriptionName);
		await MailSender.SendAsync(invite.EmailAddress, string.Format(StringLocalizer["invitation-to-access-format"], GeneralConfig.Value.SiteName), body, true);
	}

	/// <summary>
	/// Roles are checked against the invite's own subscription specifier, not the request's. The
	/// whole authorization data object is replaced, not merged.
	/// </summary>
	public virtual async Task UpdateInviteAsync(Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite, InviteData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> data)
	{
		ValidateInviteRoles(data.InviteAuthorizationData, invite.SubscriptionSpecifier);
		EnsureAuthorizationDataIsValid(data.InviteAuthorizationData.AuthorizationData);
		invite.InviteAuthorizationData = data.InviteAuthorizationData;
		AddEvent(EnumConversion.TransformEnum<CommonEventTypes, TEventTypes>(CommonEventTypes.InviteModified), invite, "Role: " + GetInviteRolesStr(data.InviteAuthorizationData, invite.SubscriptionSpecifier));
		await EntitiesRepository.SaveChangesAsync();
	}

	/// <summary>
	/// The event is queued before the deletion so that its detail can still record the invite's
	/// email address.
	/// </summary>
	public virtual async Task DeleteInviteAsync(Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite)
	{
		AddEvent(EnumConversion.TransformEnum<CommonEventTypes, TEventTypes>(CommonEventTypes.InviteDeleted), invite, "EmailAddress: " + invite.EmailAddress);
		EntitiesRepository.DeleteEntity(invite);
		await EntitiesRepository.SaveChangesAsync();
	}

	/// <summary>
	/// Records the current Agent as the grantor, then saves the changes queued by the protected
	/// overload.
	/// </summary>
	public virtual async Task FulfillInviteAsync(Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite, TAgent agent, bool deleteInvite)
	{
		await FulfillInviteAsync(invite, agent, Agent, deleteInvite);
		await EntitiesRepository.SaveChangesAsync();
	}

	/// <summary>
	/// Queues changes without saving, so callers must call SaveChangesAsync afterwards. A root
	/// invite replaces agent.RootRoles outright. A normal invite overwrites the roles on an
	/// existing access entry for that subscription, or adds a new entry. The agent is returned
	/// through Task.FromResult.
	/// </summary>
	protected virtual Task<TAgent> FulfillInviteAsync(Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite, TAgent agent, TAgent grantor, bool deleteInvite)
	{
		EnsureAuthorizationDataIsValid(invite.InviteAuthorizationData.AuthorizationData);
		if (invite.SubscriptionSpecifier.IsRoot)
		{
			agent.RootRoles = invite.InviteAuthorizationData.RootAuthorizationData.Roles;
		}
		else
		{
			// Fulfilling twice for the same subscription finds the existing entry and overwrites
			// its roles instead of adding a duplicate.
			TSubscriptionAccess appSubscription = agent.AppSubscriptions.FirstOrDefault((TSubscriptionAccess a) => a.SubscriptionId == invite.SubscriptionId);
			if (appSubscription == null)
			{
				agent.AppSubscriptions.Add(new TSubscriptionAccess
				{
					SubscriptionId = invite.SubscriptionSpecifier.NormalSubscriptionId,
					Roles = invite.InviteAuthorizationData.AuthorizationData.Roles
				});
			}
			else
			{
				appSubscription.Roles = invite.InviteAuthorizationData.AuthorizationData.Roles;
			}
		}
		// The event's actor is the explicit grantor and its subject is the agent as a User entity.
		// The detail lists the roles and whether the invite is being removed.
		EntitiesRepository.AddEntity(Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>.Create(grantor, EnumConversion.TransformEnum<CommonEventTypes, TEventTypes>(CommonEventTypes.InviteFulfilled), EnumConversion.TransformEnum<CommonEntityTypes, TEntityTypes>(CommonEntityTypes.User), agent.Id, invite.SubscriptionSpecifier, $"Roles: {GetInviteRolesStr(invite.InviteAuthorizationData, invite.SubscriptionSpecifier)}, Invite deleted: {deleteInvite}"));
		if (deleteInvite)
		{
			// The deletion is only queued here and takes effect with the caller's save.
			EntitiesRepository.DeleteEntity(invite);
		}
		return Task.FromResult(agent);
	}

	/// <summary>
	/// ClaimCode.Parse normalizes the input before the lookup, and an unknown code throws
	/// InvalidCode. The current Agent must be a TUser, or the cast throws. The grantor is
	/// invite.Agent, the invite's creator. Because deleteInvite is true, a claimed code is removed
	/// and cannot be used again.
	/// </summary>
	public virtual async Task ClaimInviteAsync(string claimCode)
	{
		string code = ClaimCode.Parse(claimCode);
		Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite = await EntitiesRepository.Invites.FirstOrDefaultAsync((Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> i) => i.ClaimCode == code);
		if (invite == null)
		{
			throw new ApiException<TErrorCodes>(EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.InvalidCode), "Invalid claim code: " + claimCode);
		}
		await FulfillInviteAsync(invite, (TUser)Agent, invite.Agent, deleteInvite: true);
		await EntitiesRepository.SaveChangesAsync();
	}

	/// <summary>
	/// Root specifiers check RootAuthorizationData.Roles, and all others check
	/// AuthorizationData.Roles. A null list gives null, and null != true holds, so both null and
	/// empty lists throw NoRoleSpecified.
	/// </summary>
	protected virtual void ValidateInviteRoles(InviteAuthorizationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> inviteRoles, SubscriptionSpecifier subscriptionSpecifier)
	{
		if (subscriptionSpecifier.IsRoot)
		{
			if (inviteRoles.RootAuthorizationData.Roles?.Any() != true)
			{
				throw new ApiException<TErrorCodes>(EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.NoRoleSpecified), "You need to specify at least one role on the Roles field");
			}
		}
		else if (inviteRoles.AuthorizationData.Roles?.Any() != true)
		{
			throw new ApiException<TErrorCodes>(EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.NoRoleSpecified), "You need to specify at least one role on the Roles field");
		}
	}

	/// <summary>
	/// Picks the role list that matches the specifier and dereferences it without a null check.
	/// Create and update call it only after ValidateInviteRoles has passed.
	/// </summary>
	protected virtual string GetInviteRolesStr(InviteAuthorizationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> inviteRoles, SubscriptionSpecifier subscriptionSpecifier)
	{
		if (subscriptionSpecifier.IsRoot)
		{
			return inviteRoles.RootAuthorizationData.Roles.JoinAsString();
		}
		return inviteRoles.AuthorizationData.Roles.JoinAsString();
	}

	/// <summary>
	/// Applies no request-subscription filter, so every subscription is returned.
	/// </summary>
	public virtual async Task<List<TSubscription>> GetSubscriptionsAsync()
	{
		return await EntitiesRepository.Subscriptions.ToListAsync();
	}

	/// <summary>
	/// Throws SubscriptionNotFound rather than returning null.
	/// </summary>
	public virtual async Task<TSubscription> GetSubscriptionAsync(Guid id)
	{
		TSubscription subscription = await EntitiesRepository.GetSubscriptionAsync(id);
		if (subscription == null)
		{
			throw new ApiException<TErrorCodes>(EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.SubscriptionNotFound), $"Subscription not found: {id}");
		}
		return subscription;
	}

	/// <summary>
	/// An empty virtual hook that returns a completed task; subclasses can override it to set extra
	/// fields on sub from data.
	/// </summary>
	public virtual Task CreateSubscriptionBeforeSaveChangesAsync(TSubscriptionData data, TSubscription sub)
	{
		return Task.CompletedTask;
	}

	/// <summary>
	/// An empty virtual hook that returns a completed task, the update counterpart of the creation
	/// hook.
	/// </summary>
	public virtual Task UpdateSubscriptionBeforeSaveChangesAsync(TSubscription sub, TSubscriptionData data)
	{
		return Task.CompletedTask;
	}
}
