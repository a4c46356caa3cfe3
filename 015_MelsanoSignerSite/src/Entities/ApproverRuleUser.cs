using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities.Contracts;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// One user of an approver rule, with their approval or refusal.
/// </summary>
public class ApproverRuleUser : IHasContactOverride, IActionUserNameSnapshot
{
    public Guid Id { get; set; }

    public int Order { get; set; }

    public Guid ApproverRuleId { get; set; }
    public ApproverRule ApproverRule { get; set; }

    public Guid UserId { get; set; }
    public User User { get; set; }

    [MaxLength(200)]
    public string EmailAddress { get; set; }

    [MaxLength(25)]
    public string Phone { get; set; }

    [MaxLength(200)]
    public string OperatorEmail { get; set; }

    public IdentifierTypes? IdentifierType { get; set; }

    public bool IdentifierNotInformed { get; set; }

    /// <summary>
    /// The social name the user had when they approved or refused (kept though the user's name
    /// changes later).
    /// </summary>
    [MaxLength(200)]
    public string ActionUserSocialName { get; set; }

    public DateTimeOffset? ApprovalDate { get; set; }

    public DateTime? ApprovalDateUtc
    {
        get { return ApprovalDate?.UtcDateTime; }
        set { ApprovalDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    }

    [NotMapped]
    public bool IsApproved => ApprovalDate.HasValue;

    public DateTimeOffset? RefusalDate { get; set; }

    public DateTime? RefusalDateUtc
    {
        get { return RefusalDate?.UtcDateTime; }
        set { RefusalDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    }

    [NotMapped]
    public bool IsRefused => RefusalDate.HasValue;

    public string RefusalReason { get; set; }

    /// <summary>
    /// Set when the user is taken out of the rule; such rows are kept for the record.
    /// </summary>
    public DateTime? DeleteDateUtc { get; set; }
}
