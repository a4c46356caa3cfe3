using System.Linq;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site;

public static partial class OrderQueryExtensions
{
    /// <summary>
    /// A null authority, or any other subtype, leaves the query unfiltered.
    /// </summary>
    public static IQueryable<Order> WithAuthority(this IQueryable<Order> query, Authority authority)
    {
        switch (authority)
        {
            case RegistrationAuthority ra:
                query = query.Where(o => o.RegistrationAuthorityId == ra.Id);
                break;
            case CertificationAuthority ca:
                // A certification authority matches orders through the registration authorities
                // under it.
                query = query.Where(o => o.RegistrationAuthority.CertificationAuthorityId == ca.Id);
                break;
        }

        return query;
    }

    /// <summary>
    /// Oldest queue entry first.
    /// </summary>
    public static IQueryable<Order> FromVideoIdentificationQueue(this IQueryable<Order> query, Authority authority = null)
        => query
            .WithPendingVideoIdentification(authority)
            .OrderBy(o => o.VideoIdentificationValidationQueueEnterDateUtc);

    /// <summary>
    /// A null agent means no filter. Otherwise it keeps orders where the agent is the validator,
    /// confirmer or creator; &amp;&amp; binds tighter than ||.
    /// </summary>
    public static IQueryable<Order> WithSelfOrderFilter(this IQueryable<Order> query, Agent agent)
    {
        if (agent is not null)
            query = query.Where(o => o.ValidationAgentId.HasValue && o.ValidationAgentId == agent.Id || o.ConfirmationAgentId.HasValue && o.ConfirmationAgentId == agent.Id || o.CreatorId.HasValue && o.CreatorId == agent.Id);

        return query;
    }

    /// <summary>
    /// Orders waiting for confirmation (the validation sets WaitingConfirmation and the queue entry date), of the
    /// authority when one is given.
    /// </summary>
    public static IQueryable<Order> WithPendingConfirmation(this IQueryable<Order> query, ITimeProvider timeProvider, Authority authority = null)
        => query.Where(o => o.StatusCode == waitingConfirmationCode).WithAuthority(authority);

    /// <summary>
    /// Orders whose video identification is complete and waits for an agent's validation (the completion
    /// sets PendingValidation and the queue entry date; an agent's start sets it too, with the agent), of the
    /// authority when one is given.
    /// </summary>
    public static IQueryable<Order> WithPendingVideoIdentification(this IQueryable<Order> query, Authority authority = null)
        => query.Where(o => o.StatusCode == pendingValidationCode && o.VideoIdentificationValidationQueueEnterDateUtc != null && o.ValidationAgentId == null).WithAuthority(authority);

    // Order.Status is not mapped: the queries compare the stored code.
    static readonly string waitingConfirmationCode = OrderStatus.WaitingConfirmation.GetCode();
    static readonly string pendingValidationCode = OrderStatus.PendingValidation.GetCode();
}
