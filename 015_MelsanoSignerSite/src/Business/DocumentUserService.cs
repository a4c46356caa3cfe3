using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Business;

using System;
using System.Collections.Generic;
using System.Linq;

public class DocumentUserService
{
    public DocumentUserService()
    {
    }

    /// <summary>
    /// Gathers every user named by any flow action, whatever its status, plus the observers.
    /// Existing document users get their flag refreshed, and the missing ones are appended.
    /// Observers therefore also end up with UserHasFlowAction set to true.
    /// </summary>
    public void UpdateDocumentUsersWithFlowAction(Entities.Document doc, Entities.Agent creator)
    {
    // List of signer IDs from doc.Signers
    var users = new List<Guid>();
    // The list may hold the same user several times, once per role. Duplicates are harmless for
    // the set lookup and are removed before new DocumentUsers are created.
    IEnumerable<Guid> signers = doc.FlowActions.OfType<Entities.Signer>().Select(s => s.UserId);
    users.AddRange(signers);

    // List of approver IDs from doc.Approvers
    IEnumerable<Guid> approvers = doc.FlowActions.OfType<Approver>().Select(a => a.UserId);
    users.AddRange(approvers);

    // List of sign rule user IDs from doc.SignRules
    IEnumerable<Guid> signRuleUsers = doc.FlowActions.OfType<SignRule>().SelectMany(sr => sr.SignRuleUsers).Select(sru => sru.UserId);
    users.AddRange(signRuleUsers);

    // List of approval rule user IDs from doc.ApprovalRules
    IEnumerable<Guid> approvalRuleUsers = doc.FlowActions.OfType<ApproverRule>().SelectMany(ar => ar.ApproverRuleUsers).Select(aru => aru.UserId);
    users.AddRange(approvalRuleUsers);

    // List of observers IDs from doc.Observers
    IEnumerable<Guid> observers = doc.Observers.Select(o => o.UserId);
    users.AddRange(observers);

    // Convert to a HashSet for quick lookups
    var userIdsWithAction = users.ToHashSet();

    // For now FlowActions will be only those in pending status
    var pendingActions = doc.FlowActions.Where(fa => fa.Status == ActionStatus.Pending).ToList();

    // Update userHasAction for updated DocumentUsers
    foreach (var docUser in doc.DocumentUsers)
    {
        bool userHasFlowAction = userIdsWithAction.Contains(docUser.UserId);
        // Pending fields are recomputed only when the flag goes from false to true. Users who
        // already had the flag keep their current pending fields.
        bool actionAdded = userHasFlowAction && !docUser.UserHasFlowAction;
        docUser.UserHasFlowAction = userHasFlowAction;

        if (actionAdded)
        {
            resetPending(docUser, pendingActions);
        }
    }

    // remove Users that are already document users
    users.RemoveAll(uId => doc.DocumentUsers.Any(du => du.UserId == uId));

    // create missing DocumentUsers
    var documentUsers = users
        .Distinct()
        .Select(userId => new DocumentUser
        {
            DocumentId = doc.Id,
            UserId = userId,
            UserHasFlowAction = true,
            DocumentStatusCode = doc.StatusCode,
            DocumentUpdateDateUtc = doc.UpdateDateUtc,
        })
        .ToList();

    // if the creator is not part of the document, append him as a DocumentUser
    if (creator is Entities.User
     && documentUsers.All(du => du.UserId != creator.Id)
     && doc.DocumentUsers.All(du => du.UserId != creator.Id)
    ) {
        // The creator is added only when it is an Entities.User and appears neither among existing
        // nor new document users. UserHasFlowAction is left at its default here.
        documentUsers.Add(new DocumentUser
        {
            DocumentId = doc.Id,
            UserId = creator.Id,
            UserHasSubscriptionAccess = true,
            DocumentStatusCode = doc.StatusCode,
            DocumentUpdateDateUtc = doc.UpdateDateUtc
        });
    }

    // New users are appended after the flag loop, so that loop only visits users that already
    // existed.
    doc.DocumentUsers.AddRange(documentUsers);
    }

    /* ResetPending
     * Reset all IsPending for DocUsers
     * Reset signerId, approverId, signRuleId and approverRuleId
     * Set <isPending> as true to that specific flowactions
     */
    public void ResetPending(Document doc, Guid userId) {
        // First throws if the user is not a document user of this document.
        var docUser = doc.DocumentUsers.First(du => du.UserId == userId);
        var pendingActions = doc.FlowActions.Where(fa => fa.Status == ActionStatus.Pending);
        resetPending(docUser, pendingActions);
    }

    public void ResetPending(Document doc) {
        var pendingActions = doc.FlowActions.Where(fa => fa.Status == ActionStatus.Pending);
        // The pending query is not materialized, so it is re-evaluated for each document user.
        doc.DocumentUsers.ForEach(du => resetPending(du, pendingActions));
    }

    /// <summary>
    /// All pending fields are cleared first and then set again from the pending actions. If several
    /// actions of one kind match, the last one's id wins. A rule user counts as pending only while
    /// it has neither a signature or approval date nor a refusal date.
    /// </summary>
    private void resetPending(DocumentUser docUser, IEnumerable<FlowAction> pendingActions) {
        docUser.IsPending=false;
        docUser.SignerId= null;
        docUser.ApproverId=null;
        docUser.SignRuleId=null;
        docUser.ApproverRuleId=null;

        // update all document users that has a flow action based in the doc.FlowActions
        foreach (var fa in pendingActions) {
            switch(fa) {
                case Entities.Signer s:
                    if (s.UserId == docUser.UserId){
                        docUser.IsPending=true;
                        docUser.SignerId = s.Id;
                    }
                    break;

                case Approver a:
                    if (a.UserId == docUser.UserId) {
                        docUser.IsPending=true;
                        docUser.ApproverId = a.Id;
                    }
                    break;

                case SignRule sr:
                    var sru = sr.SignRuleUsers
                        .FirstOrDefault(sru => sru.UserId == docUser.UserId && sru.SignatureDateUtc == null && sru.RefusalDateUtc == null);
                    // Inside the switch, continue moves to the next flow action, which here has
                    // the same effect as break.
                    if (sru == null) continue;
                    docUser.IsPending=true;
                    docUser.SignRuleId = sr.Id;
                    break;

                case ApproverRule ar:
                    var aru = ar.ApproverRuleUsers
                        .FirstOrDefault(aru => aru.UserId == docUser.UserId && aru.ApprovalDateUtc == null && aru.RefusalDateUtc == null);
                    if (aru == null) continue;
                    docUser.IsPending=true;
                    docUser.ApproverRuleId = ar.Id;
                    break;

                default:
                    // Every FlowAction subtype needs a case here, or this method throws for any
                    // document that holds it.
                    throw new NotSupportedException($"Unsupported type: {fa.GetType()}");
            }
        }
    }
}
