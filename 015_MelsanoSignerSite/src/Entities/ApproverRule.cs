using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities.Contracts;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// A flow action where a number of the listed users must approve (the approval counterpart of SignRule).
/// </summary>
public class ApproverRule : FlowAction, IUserNotifiable
{
    public string RuleName { get; set; }

    public int NumberRequiredApprovers { get; set; }

    public bool AllowRuleFlowToContinueIfRefused { get; set; }

    public List<ApproverRuleUser> ApproverRuleUsers { get; set; }

    /// <summary>
    /// The flag of the user's own rule user (false when the user is none of the rule's users).
    /// </summary>
    public override bool IsIdentifierNotInformedForUser(User user)
        => ApproverRuleUsers?.FirstOrDefault(u => u.UserId == user.Id)?.IdentifierNotInformed ?? false;

    /// <summary>
    /// The language set on the rule wins; otherwise that of the rule user with the given id.
    /// </summary>
    public NotificationLanguage? GetNotificationLanguage(Guid? ruleUserId = null)
    {
        if (NotificationLanguage is not null)
        {
            return NotificationLanguage;
        }

        return ApproverRuleUsers?.FirstOrDefault(ruleUser => ruleUser.Id == ruleUserId)?.User.NotificationLanguage;
    }

    public override List<User> GetUsers() => ApproverRuleUsers?.Select(u => u.User).ToList() ?? new();
}
