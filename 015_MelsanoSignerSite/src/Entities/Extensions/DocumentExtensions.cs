/*
 * Eager-loads what a document report needs: the creator, subscription and folder, the users behind
 * every flow action, and each observer's user.
 */
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Entities.Extensions;

public static class DocumentExtensions
{
    /// <summary>
    /// FlowActions is included three times because each ThenInclude chain starts from its own
    /// Include. The casts let EF Core load navigations that exist only on the Approver, Signer or
    /// SignRule subtypes; actions of any other type skip that branch.
    /// </summary>
    public static IQueryable<Document> IncludeReportParticipant(this IQueryable<Document> query)
        => query.Include(d => d.CreatedBy)
            .Include(d => d.Subscription)
            .Include(d => d.Folder)

            // include FlowActions
            .Include(d => d.FlowActions)

            // include User of each Approver
            .ThenInclude(fa => ((Approver)fa).User)

            // include User of each Signer
            .Include(d => d.FlowActions)
            .ThenInclude(fa => ((Signer)fa).User)

            // include User of each SignRuleUser
            .Include(d => d.FlowActions)
            .ThenInclude(fa => ((SignRule)fa).SignRuleUsers)
            .ThenInclude(sru => sru.User)

            // include each Observer's User
            .Include(d => d.Observers).ThenInclude(o => o.User);
}
