using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.EmailTemplates;
using Melsano.Signer.Api.Mark;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.Configuration;
using System.Linq;
using Hangfire;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentUserService
    {
        /// <summary>
        /// Todos os usuários envolvidos neste documento tem que ter um DocumentUser com o UserHasAccess = True
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="creator"></param>
        public void UpdateDocumentUsersWithFlowAction(Document doc, Agent creator)
        {
            // This list may hold the same id several times, for example a user who is both a
            // signer and an observer. The Distinct below collapses such repeats.
            List<Guid> userIds = new List<Guid>();

            // add signers of this document
            var docSignerIds = doc.FlowActions.OfType<Entities.Signer>().Select(s => s.UserId);
            userIds.AddRange(docSignerIds);

            // add approvers of this document
            var docApproverIds = doc.FlowActions.OfType<Approver>().Select(a => a.UserId);
            userIds.AddRange(docApproverIds);

            // add sign-rule-signers of this document
            var docSignRuleSignerIds = doc.FlowActions.OfType<SignRule>().SelectMany(sr => sr.SignRuleUsers).Select(sru => sru.UserId);
            userIds.AddRange(docSignRuleSignerIds);

            // add approver-rule-signers of this document
            var docApproverRuleSigners = doc.FlowActions.OfType<ApproverRule>().SelectMany(ar => ar.ApproverRuleUsers).Select(aru => aru.UserId);
            userIds.AddRange(docApproverRuleSigners);

            // add users of this document
            var docUsers = doc.Observers.Select(o => o.UserId);
            userIds.AddRange(docUsers);


            // Observers count too, so a user whose only role is observer still keeps
            // UserHasFlowAction set to true.
            var userWoutflowActions = doc.DocumentUsers.Where(du => du.UserHasFlowAction && !userIds.Contains(du.UserId));

            foreach (var du in userWoutflowActions)
            {
                du.UserHasFlowAction = false;
            }

            foreach (var du in doc.DocumentUsers.Where(du => !du.UserHasFlowAction && userIds.Contains(du.UserId)))
            {
                du.UserHasFlowAction = true;
            }

            // Filtra userIds removendo os que já estão na lista de DocumentUsers
            userIds.RemoveAll(uId => doc.DocumentUsers.Any(du => du.UserId == uId));

            // Ids that already have a row were removed just above, so these rows are only for
            // users new to the document, with one row per user.
            List<DocumentUser> defScope = userIds.Distinct().Select(userId => new DocumentUser
            {
                DocumentId = doc.Id,
                UserId = userId,
                UserHasFlowAction = true,
                DocumentStatusCode = doc.StatusCode,
                DocumentUpdateDateUtc = doc.UpdateDateUtc
            }).ToList();

            // The creator gets a row only when it is a User and has no row yet. That row has
            // UserHasSubscriptionAccess set and leaves UserHasFlowAction at its default. A creator
            // who is also a signer already has a new row from the list above, so this block adds
            // nothing and UserHasSubscriptionAccess stays unset on that row.
            var tmp = creator as Melsano.Signer.Site.Entities.User;
            if (tmp != null && defScope.All(du => du.UserId != creator.Id))
            {
                // Create a last new defScope to the user who is creating the document
                if (doc.DocumentUsers.All(du => du.UserId != creator.Id))
                {
                    defScope.Add(new DocumentUser
                    {
                        DocumentId = doc.Id,
                        UserId = creator.Id,
                        UserHasSubscriptionAccess = true,
                        DocumentStatusCode = doc.StatusCode,
                        DocumentUpdateDateUtc = doc.UpdateDateUtc
                    });
                }
            }

            // Finalmente, inclui os registros na tabela DocumentUsers
            doc.DocumentUsers.AddRange(defScope);
        }


        /// <summary>
        /// First throws InvalidOperationException if the user has no DocumentUser row on this
        /// document.
        /// </summary>
        public void ResetPending(Document doc, Guid userId)
        {
            var du = doc.DocumentUsers.First(du => du.UserId == userId);
            var pendingActions = doc.FlowActions.Where(fa => fa.Status == ActionStatus.Todo);

            resetPending(du, pendingActions);
        }

        public void ResetPending(Document doc)
        {
            var pendingActions = doc.FlowActions.Where(fa => fa.Status == ActionStatus.Todo);

            doc.DocumentUsers.ForEach(du => resetPending(du, pendingActions));
        }

        private void resetPending(DocumentUser docUser, IEnumerable<FlowAction> pendingActions)
        {
            docUser.IsPending = false;
            docUser.SignerId = null;
            docUser.ApproverId = null;
            docUser.SignRuleId = null;
            docUser.ApproverRuleId = null;

            // add signers of this document
            foreach (var fa in pendingActions)
            {
                if (fa is Entities.Signer s)
                {
                    if (s.UserId == docUser.UserId)
                    {
                        docUser.IsPending = true;
                        docUser.SignerId = s.Id;
                    }
                }
                else if (fa is Approver a)
                {
                    if (a.UserId == docUser.UserId)
                    {
                        docUser.IsPending = true;
                        docUser.ApproverId = a.Id;
                    }
                }
                else if (fa is SignRule sr)
                {
                    // A rule member counts as pending only if they have neither signed nor
                    // refused. The rule's own id is stored, not the member's.
                    var sru = sr.SignRuleUsers.FirstOrDefault(
                        sru => sru.UserId == docUser.UserId
                        && !sru.SignatureDateUtc.HasValue
                        && !sru.RefusalDateUtc.HasValue);

                    if (sru != null)
                    {
                        docUser.IsPending = true;
                        docUser.SignRuleId = sr.Id;
                    }
                }
                else if (fa is ApproverRule ar)
                {
                    var aru = ar.ApproverRuleUsers.FirstOrDefault(
                        aru => aru.UserId == docUser.UserId
                        && !aru.ApprovalDateUtc.HasValue
                        && !aru.RefusalDateUtc.HasValue);

                    if (aru != null)
                    {
                        docUser.IsPending = true;
                        docUser.ApproverRuleId = ar.Id;
                    }
                }
                else
                {
                    throw new NotSupportedException($"Unsupported type: {fa.GetType()}");
                }
            }
        }
    }
}
