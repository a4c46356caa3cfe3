/*
 * Reads and writes document groups through the EF Core context: it creates groups, links documents
 * to them at given positions, finds groups holding every given document, lists a group's live
 * documents in position order, and gathers one user's signing and approval actions across a group.
 * Create and AddDocument only add entities to the context and never save, so the caller must save
 * changes afterwards. Every read except SelectGroupsContainingAllAsync skips documents marked
 * deleted.
 */
using System.Linq.Expressions;

using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;

using Microsoft.EntityFrameworkCore;

using Melsano.Spa.Engine;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;

namespace Melsano.Signer.Site.Business.Repositories;

public class DocumentGroupRepository
{
    private readonly AppDbContext dbContext;

    public DocumentGroupRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// The Id is generated here rather than by the database, so the returned group can be passed to
    /// AddDocument before anything is saved.
    /// </summary>
    public DocumentGroup Create(Guid subscriptionId, string name, string? description)
    {
        var group = new DocumentGroup
        {
            Id = Guid.NewGuid(),
            Name = name,
            Description = description,
            SubscriptionId = subscriptionId,
            CreationDate = DateTimeOffset.UtcNow
        };

        dbContext.DocumentGroups.Add(group);

        return group;
    }

    /// <summary>
    /// Position is stored as given, and the SelectDocumentIdsAsync overloads sort by it.
    /// </summary>
    public void AddDocument(DocumentGroup group, Guid documentId, int position)
    {
        dbContext.DocumentGroupDocuments.Add(new DocumentGroupDocument
        {
            DocumentGroupId = group.Id,
            DocumentId = documentId,
            Position = position
        });
    }

    public async Task<List<Guid>> SelectGroupsContainingAllAsync(List<Guid> documentIds)
    {
        // Duplicates are removed so the per-group row count can be compared with the number of
        // IDs. For example, [A, A, B] becomes [A, B], and a group linking A and B has 2 matching
        // rows, which equals 2. A group that also holds other documents still matches. An empty
        // list matches no rows and so returns no groups.
        var distinctIds = documentIds.Distinct().ToList();

        var matching = await dbContext.DocumentGroupDocuments
            .Where(gd => distinctIds.Contains(gd.DocumentId))
            .GroupBy(gd => gd.DocumentGroupId)
            .Where(g => g.Count() == distinctIds.Count)
            .Select(g => g.Key)
            .ToListAsync();

        return matching;
    }

    public Task<DocumentGroup?> SelectByIdAsync(Guid id)
    {
        var query = dbContext.DocumentGroups.Where(g => g.Id == id);

        return query.FirstOrDefaultAsync();
    }

    public Task<List<Guid>> SelectDocumentIdsAsync(Guid id)
    {
        var query = dbContext.DocumentGroupDocuments
            .Where(gd => gd.DocumentGroupId == id && !gd.Document.IsDeleted)
            .OrderBy(gd => gd.Position)
            .Select(gd => gd.DocumentId);

        return query.ToListAsync();
    }

    public Task<bool> ContainsDocumentAsync(Guid id, Guid documentId)
    {
        var query = dbContext.DocumentGroupDocuments
            .Where(gd => gd.DocumentGroupId == id && gd.DocumentId == documentId && !gd.Document.IsDeleted);

        return query.AnyAsync();
    }

    /// <summary>
    /// Non-deleted document IDs of a group that belong to the given subscription, in position order.
    /// </summary>
    public Task<List<Guid>> SelectDocumentIdsAsync(Guid id, Guid subscriptionId)
    {
        var query = dbContext.DocumentGroupDocuments
            .Where(gd => gd.DocumentGroupId == id && gd.Document.SubscriptionId == subscriptionId && !gd.Document.IsDeleted)
            .OrderBy(gd => gd.Position)
            .Select(gd => gd.DocumentId);

        return query.ToListAsync();
    }

    /// <summary>
    /// Actions of the user over the group's non-deleted documents, each flagged by whether it was released.
    /// </summary>
    public async Task<List<GroupTicketAction>> SelectTicketActionsAsync(Guid id, Guid userId)
    {
        // The stored status code is compared, not the enum value, because StatusCode holds the
        // encoded form.
        var notReleasedStatus = EnumEncoding.GetCode(ActionStatus.NotReleased);

        // This is the shared base query; each of the four typed queries below runs as its own
        // database round trip.
        var actions = dbContext.FlowActions
            .Where(fa => fa.Document.DocumentGroups.Any(gd => gd.DocumentGroupId == id) && !fa.Document.IsDeleted);

        // Direct signer and approver actions have no rule user, so RuleUserId is null. The email
        // falls back to the linked user's address when the action has none of its own.
        var signerActions = await actions.OfType<Entities.Signer>()
            .Where(s => s.UserId == userId)
            .Select(s => new { DocumentId = s.DocumentId, FlowActionId = s.Id, RuleUserId = (Guid?)null, EmailAddress = s.EmailAddress ?? s.User!.EmailAddress, StatusCode = s.StatusCode })
            .ToListAsync();

        var approverActions = await actions.OfType<Approver>()
            .Where(a => a.UserId == userId)
            .Select(a => new { DocumentId = a.DocumentId, FlowActionId = a.Id, RuleUserId = (Guid?)null, EmailAddress = a.EmailAddress ?? a.User!.EmailAddress, StatusCode = a.StatusCode })
            .ToListAsync();

        // Rule actions yield one row per rule user matching the user, carrying that rule user's
        // Id, while the status comes from the rule itself.
        var signRuleActions = await actions.OfType<SignRule>()
            .SelectMany(r => r.SignRuleUsers.Where(u => u.UserId == userId), (r, u) => new { DocumentId = r.DocumentId, FlowActionId = r.Id, RuleUserId = (Guid?)u.Id, EmailAddress = u.EmailAddress ?? u.User!.EmailAddress, StatusCode = r.StatusCode })
            .ToListAsync();

        var approverRuleActions = await actions.OfType<ApproverRule>()
            .SelectMany(r => r.ApproverRuleUsers.Where(u => u.UserId == userId), (r, u) => new { DocumentId = r.DocumentId, FlowActionId = r.Id, RuleUserId = (Guid?)u.Id, EmailAddress = u.EmailAddress ?? u.User!.EmailAddress, StatusCode = r.StatusCode })
            .ToListAsync();

        // Released is true for any status other than NotReleased. Results are ordered signers,
        // then approvers, then sign rules, then approver rules.
        return signerActions.Concat(approverActions).Concat(signRuleActions).Concat(approverRuleActions)
            .Select(a => new GroupTicketAction(new FlowActionDto.TicketAction(a.DocumentId, a.FlowActionId, a.RuleUserId), a.EmailAddress, a.StatusCode != notReleasedStatus))
            .ToList();
    }
}
