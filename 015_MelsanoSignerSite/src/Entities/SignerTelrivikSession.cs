/*
 * Tracks one Telrivik session opened for a user on a flow action, identified by a code and moving
 * from Pending to a completed, failed or cancelled status. The public constructor fills every
 * identity field and stamps the creation time; afterwards only Status is settable from outside,
 * and the outcome dates have private setters.
 */
namespace Melsano.Signer.Site.Entities;

using Melsano.Signer.Api.Telrivik;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

public class SignerTelrivikSession
{
    /// <summary>
    /// Marked obsolete as an error so application code cannot call it; only reflection-based
    /// construction can reach it.
    /// </summary>
    [Obsolete("For EF only", error: true)]
    public SignerTelrivikSession() { }

    /// <summary>
    /// flowAction and user must be non-null, since their Ids are read; Code is not checked against
    /// its 256-character limit here.
    /// </summary>
    public SignerTelrivikSession(FlowAction flowAction, User user, string code)
    {
        Id = Guid.NewGuid();
        FlowActionId = flowAction.Id;
        FlowAction = flowAction;

        UserId = user.Id;
        User = user;

        Code = code;
        Status = TelrivikSessionStatus.Pending;
        CreationDateUtc = DateTime.UtcNow;
    }

    [Key]
    public Guid Id { get; private set; }

    [Required, MaxLength(256)]
    public string Code { get; private set; }

    public Guid FlowActionId { get; private set; }

    public FlowAction FlowAction { get; private set; }

    public Guid UserId { get; private set; }

    public User User { get; private set; }

    [NotMapped]
    public TelrivikSessionStatus Status { get; set; }

    /// <summary>
    /// A one-character column; both directions go through EnumEncoding, so the stored code is
    /// always derived from Status.
    /// </summary>
    [Required, MaxLength(1)]
    public string StatusCode
    {
        get { return Spa.Engine.EnumEncoding.GetCode(Status); }
        set { Status = Spa.Engine.EnumEncoding.GetValue<TelrivikSessionStatus>(value); }
    }

    [NotMapped]
    public DateTimeOffset CreationDate { get; private set; }

    public DateTime CreationDateUtc
    {
        get { return CreationDate.UtcDateTime; }
        private set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); }
    }

    /// <summary>
    /// Typed view of CompletionDateUtcValue, which is the stored column despite the naming.
    /// </summary>
    [NotMapped]
    public DateTimeOffset? CompletionDateUtc { get; private set; }

    public DateTime? CompletionDateUtcValue
    {
        get { return CompletionDateUtc?.UtcDateTime; }
        private set { CompletionDateUtc = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    }

    [NotMapped]
    public DateTimeOffset? FailureDate { get; private set; }

    public DateTime? FailureDateUtc
    {
        get { return FailureDate?.UtcDateTime; }
        private set { FailureDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    }

    [NotMapped]
    public DateTimeOffset? CancellationDate { get; private set; }

    public DateTime? CancellationDateUtc
    {
        get { return CancellationDate?.UtcDateTime; }
        private set { CancellationDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    }

    /// <summary>
    /// Status is a single enum value, so at most one of these four flags is true.
    /// </summary>
    [NotMapped]
    public bool IsActive => Status == TelrivikSessionStatus.Pending;

    [NotMapped]
    public bool IsCompleted => Status == TelrivikSessionStatus.Completed;

    [NotMapped]
    public bool IsFailed => Status == TelrivikSessionStatus.Failed;

    [NotMapped]
    public bool IsCancelled => Status == TelrivikSessionStatus.Cancelled;
}
