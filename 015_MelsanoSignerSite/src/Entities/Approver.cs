using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities.Contracts;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// A flow action where one user approves the document (the approval counterpart of Signer).
/// </summary>
public class Approver : FlowAction, IUserNotifiable, IHasContactOverride
{
    [MaxLength(200)]
    public string? EmailAddress { get; set; }

    [MaxLength(25)]
    public string? Phone { get; set; }

    /// <summary>
    /// E-mail of the operator acting for the user, if any.
    /// </summary>
    [MaxLength(200)]
    public string? OperatorEmail { get; set; }

    public bool IdentifierNotInformed { get; set; }

    public override bool IsIdentifierNotInformedForUser(User user) => IdentifierNotInformed && UserId == user.Id;

    public Guid UserId { get; set; }

    public User User { get; set; } = null!;

    public NotificationLanguage? GetNotificationLanguage(Guid? ruleUserId = null) => NotificationLanguage ?? User?.NotificationLanguage;

    public override List<User> GetUsers() => new() { User };
}
