using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Business;

public class ApproverService
{
    private readonly ExceptionBuilder exception;

    public ApproverService(ExceptionBuilder exception)
    {
        this.exception = exception;
    }

    /// <summary>
    /// The flow action an approval is for: one of the document's approver actions, pending. With a
    /// user, the user must be its approver (or an approver of its rule who has not decided yet);
    /// with the ticket's destination e-mail, the approval must be addressed to it.
    /// </summary>
    public FlowAction ValidateApprovalRequest(Document doc, Guid flowActionId, User user = null, string ticketDestinationEmail = null)
    {
        var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == flowActionId)
            ?? throw exception.Api(ErrorCodes.FlowActionNotFound);

        if (flowAction is not (Approver or ApproverRule))
            throw exception.Api(ErrorCodes.UserNotAllowedToApproveInThisDocument);

        if (flowAction.Status != ActionStatus.Pending)
            throw exception.Api(ErrorCodes.FlowActionIsNotPendingApproval);

        if (user != null)
        {
            if (flowAction is Approver approver && approver.UserId != user.Id)
                throw exception.Api(ErrorCodes.UserNotAllowedToApproveInThisDocument);

            if (flowAction is ApproverRule approverRule)
            {
                var ruleUser = approverRule.ApproverRuleUsers.FirstOrDefault(aru => aru.UserId == user.Id)
                    ?? throw exception.Api(ErrorCodes.UserIsNotMemberOfApproverRule, new { userId = user.Id });
                if (ruleUser.IsApproved || ruleUser.IsRefused)
                    throw exception.Api(ErrorCodes.FlowActionIsNotPendingApproval);
            }
        }

        if (!string.IsNullOrEmpty(ticketDestinationEmail))
        {
            var addressed = flowAction switch
            {
                Approver a => string.Equals(a.EmailAddress ?? a.User?.EmailAddress, ticketDestinationEmail, StringComparison.OrdinalIgnoreCase),
                ApproverRule r => r.ApproverRuleUsers.Any(aru => string.Equals(aru.EmailAddress ?? aru.User?.EmailAddress, ticketDestinationEmail, StringComparison.OrdinalIgnoreCase)),
                _ => false,
            };
            if (!addressed)
                throw exception.Api(ErrorCodes.UserNotAllowedToApproveInThisDocument);
        }

        return flowAction;
    }
}
