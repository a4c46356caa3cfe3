/*
 * Hides agent identity in event, audit-trail and order-transition models when the order
 * configuration enables agent data anonymization. Every public path goes through
 * GetAnonymizedAgentIdsAsync. That method finds the request's registration authority through the
 * request subscription and the subscription cache, then returns an empty set when the option is
 * off, the subscription is root or missing, or the user's confirmation claim matches the
 * authority's certification authority. Otherwise it marks as anonymized each given agent id that
 * SelectAgentIdsWithRolesAsync does not return for that authority. Callers then clear the
 * identifying fields on matching models and set their anonymized flags.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EventEntity = Melsano.Spa.Engine.Entities.Event<Melsano.AmpliaRegNg.Site.Entities.Subscription, Melsano.AmpliaRegNg.Site.Entities.Agent, Melsano.AmpliaRegNg.Site.Entities.SubscriptionAccess, Melsano.AmpliaRegNg.Api.EventTypes, Melsano.AmpliaRegNg.Api.EntityTypes, Melsano.AmpliaRegNg.Api.Roles, Melsano.AmpliaRegNg.Api.RootRoles>;

namespace Melsano.AmpliaRegNg.Site.Business;

public class EventAnonymizationService
{
	private readonly RequestContext requestContext;
	private readonly SubscriptionCache subscriptionCache;
	private readonly SubscriptionAccessRepository subscriptionAccessRepository;
	private readonly ModelConverter mc;
	private readonly IHttpContextAccessor httpContextAccessor;
	private readonly IOptions<OrderConfig> orderConfig;

	public EventAnonymizationService(
		IHttpContextAccessor httpContextAccessor,
		RequestContext requestContext,
		SubscriptionCache subscriptionCache,
		SubscriptionAccessRepository subscriptionAccessRepository,
		ModelConverter mc,
		IOptions<OrderConfig> orderConfig)
	{
		this.httpContextAccessor = httpContextAccessor;
		this.requestContext = requestContext;
		this.subscriptionCache = subscriptionCache;
		this.subscriptionAccessRepository = subscriptionAccessRepository;
		this.mc = mc;
		this.orderConfig = orderConfig;
	}

	public Task<List<Api.EventModel>> ToModelsAsync(IEnumerable<EventEntity> events)
	{
		return toAnonymizedModelsAsync(events, mc.ToAppModel);
	}

	public async Task<AuditTrailModel> ToAuditTrailModelAsync(Order order, IEnumerable<EventEntity> events)
	{
		var eventModels = await toAnonymizedModelsAsync(events, mc.ToAuditTrailModel);

		// Only the audit trail also clears the agent name; the plain event models from
		// ToModelsAsync keep it.
		foreach (var m in eventModels.Where(m => m.IsAgentAnonymized))
		{
			m.AgentName = null;
		}

		// The confirmation agent needs its own lookup; a null ConfirmationAgentId is filtered out
		// there, giving an empty set, so the agent is converted unchanged.
		var anonymizedAgentIds = await GetAnonymizedAgentIdsAsync(new[] { order.ConfirmationAgentId });

		return new AuditTrailModel
		{
			Events = eventModels,
			ConfirmationAgent = toAuditTrailAgentModel(order.ConfirmationAgent, anonymizedAgentIds)
		};
	}

	public async Task<bool> IsAgentAnonymizedAsync(Guid? agentId)
	{
		var anonymizedAgentIds = await GetAnonymizedAgentIdsAsync(new[] { agentId });

		// A null id, disabled anonymization or an agent with roles all give an empty set and so
		// false.
		return anonymizedAgentIds.Count > 0;
	}

	public async Task AnonymizeConfirmationAgentsAsync(IEnumerable<OrderStatusTransitionModel> transitions)
	{
		// Transitions without a confirmation agent pass a null id, which the lookup drops.
		var anonymizedAgentIds = await GetAnonymizedAgentIdsAsync(transitions.Select(t => t.ConfirmationAgent?.Id));

		foreach (var transition in transitions.Where(
			t => t.ConfirmationAgent != null && anonymizedAgentIds.Contains(t.ConfirmationAgent.Id)))
		{
			transition.ConfirmationAgent = null;
			transition.IsConfirmationAgentAnonymized = true;
		}
	}

	private AuditTrailAgentModel toAuditTrailAgentModel(User agent, ISet<Guid> anonymizedAgentIds)
	{
		if (agent == null)
		{
			return null;
		}

		if (!anonymizedAgentIds.Contains(agent.Id))
		{
			return mc.ToAuditTrailAgentModel(agent);
		}

		// An anonymized agent still produces a model, carrying only the flag, so the audit trail
		// shows that a confirmation agent existed.
		return new AuditTrailAgentModel { IsAnonymized = true };
	}

	private async Task<List<TModel>> toAnonymizedModelsAsync<TModel>(IEnumerable<EventEntity> events, Func<EventEntity, TModel> toModel) where TModel : Api.EventModel
	{
		// ToList materializes the models so that the instances changed below are the ones
		// returned; a deferred query would rebuild fresh models on each enumeration and lose the
		// changes.
		var models = events.Select(toModel).ToList();
		var anonymizedAgentIds = await GetAnonymizedAgentIdsAsync(models.Select(m => m.AgentId));
		// The event stays in the list; only its agent id, remote address and port are cleared.
		foreach (var model in models.Where(m => m.AgentId.HasValue && anonymizedAgentIds.Contains(m.AgentId.Value)))
		{
			model.AgentId = null;
			model.RemoteIPAddress = null;
			model.RemotePort = null;
			model.IsAgentAnonymized = true;
		}
		return models;
	}

	public async Task<ISet<Guid>> GetAnonymizedAgentIdsAsync(IEnumerable<Guid?> agentIds)
	{
		if (!orderConfig.Value.AnonymizeAgentData)
		{
			return new HashSet<Guid>();
		}

		var registrationAuthority = await getRequestRegistrationAuthorityAsync();
		if (registrationAuthority == null)
		{
			return new HashSet<Guid>();
		}

		if (isCertificationAuthorityConfirmationAgent(registrationAuthority))
		{
			return new HashSet<Guid>();
		}

		// Nulls and duplicates are dropped, e.g. [a, null, a, b] becomes [a, b]; an empty result
		// skips the repository call.
		var candidateIds = agentIds.Where(id => id.HasValue).Select(id => id.Value).Distinct().ToList();
		if (candidateIds.Count == 0)
		{
			return new HashSet<Guid>();
		}

		var eligibleAgentIds = await subscriptionAccessRepository.SelectAgentIdsWithRolesAsync(registrationAuthority.Id, candidateIds);

		// Example: candidates [a, b] and repository result [b] give {a}, so only agent a is
		// anonymized.
		return candidateIds.Except(eligibleAgentIds).ToHashSet();
	}

	private bool isCertificationAuthorityConfirmationAgent(RegistrationAuthority registrationAuthority)
	{
		// A missing HttpContext or claim counts as no match, so anonymization still applies.
		var certificationAuthorityConfirmationClaim = httpContextAccessor.HttpContext?.User.GetCertificationAuthorityConfirmationClaim();
		var registrationAuthorityCertificationAuthorityId = registrationAuthority.CertificationAuthorityId;

		if (certificationAuthorityConfirmationClaim == null)
		{
			return false;
		}

		return certificationAuthorityConfirmationClaim == registrationAuthorityCertificationAuthorityId;
	}

	private async Task<RegistrationAuthority> getRequestRegistrationAuthorityAsync()
	{
		// A root or missing request subscription yields null, which turns anonymization off; a
		// cached subscription that is not a RegistrationAuthority also yields null through the as
		// cast.
		if (requestContext.RequestSubscription is not { IsRoot: false } requestSubscription)
		{
			return null;
		}

		return await subscriptionCache.GetAsync(requestSubscription.NormalSubscriptionId) as RegistrationAuthority;
	}

}
