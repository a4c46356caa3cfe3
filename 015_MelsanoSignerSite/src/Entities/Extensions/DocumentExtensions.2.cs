/*
 * Adds a query extension that eager-loads a document's creator, subscription, folder, flow-action
 * users, sign-rule users and observer users.
 */
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Entities.Extensions;

public static class DocumentExtensions
{
    public static IQueryable<Document> IncludeReportParticipant(this IQueryable<Document> query)
    {
        // FlowActions is included again before each typed ThenInclude because every chain needs
        // its own starting Include. The as casts let EF Core load users only on rows of the
        // matching derived type.
        return query
			.Include(d => d.CreatedBy)
        	.Include(d => d.Subscription)
			.Include(d => d.Folder)
			.Include(d => d.FlowActions)
        	.ThenInclude(fa => (fa as Approver).User)
        	.Include(d => d.FlowActions)
        	.ThenInclude(fa => (fa as Signer).User)
        	.Include(d => d.FlowActions)
        	.ThenInclude(fa => (fa as SignRule).SignRuleUsers)
        	.ThenInclude(sru => sru.User)
			.Include(d => d.Observers)
        	.ThenInclude(o => o.User);
    }

}
