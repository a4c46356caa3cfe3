using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto;

/// <summary>
/// What every action ticket carries: who it was issued to (an e-mail, a phone with how it is
/// authenticated, or the requesting application/user) and until when it is valid (written from
/// its callers: the ticket providers issue and decode these, the document services read them).
/// </summary>
[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public class FlowActionTicket
{
    public string? RecipientEmail { get; set; }
    public string? RecipientPhone { get; set; }
    public TicketPhoneAuthenticationType? PhoneAuthenticationType { get; set; }
    public Guid? RequesterApplicationId { get; set; }
    public Guid? RequesterUserId { get; set; }
    public DateTimeOffset? ExpirationDate { get; set; }

    /// <summary>
    /// A ticket without an expiration date never expires.
    /// </summary>
    [JsonIgnore]
    public bool IsExpired => ExpirationDate.HasValue && ExpirationDate.Value < DateTimeOffset.Now;

    /// <summary>
    /// How the ticket was authenticated, from who it was issued to; the phone types are converted
    /// by name (their values differ).
    /// </summary>
    [JsonIgnore]
    public FlowActionTicketAuthenticationType AuthenticationType =>
        RequesterApplicationId.HasValue ? FlowActionTicketAuthenticationType.Application
        : !string.IsNullOrEmpty(RecipientEmail) ? FlowActionTicketAuthenticationType.Email
        : !string.IsNullOrEmpty(RecipientPhone) ? Enum.Parse<FlowActionTicketAuthenticationType>((PhoneAuthenticationType ?? TicketPhoneAuthenticationType.SMS).ToString())
        : FlowActionTicketAuthenticationType.None;
}

/// <summary>
/// A ticket for one flow action (or one rule user's slot of it).
/// </summary>
[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public class FlowActionTicketDto : FlowActionTicket
{
    public Guid FlowActionId { get; set; }
    public Guid? RuleUserId { get; set; }
    public bool? DigitalSignatureOnly { get; set; }
    public CentralizedTicketOrigin? CentralizedOrigin { get; set; }
}

/// <summary>
/// One action of a batch ticket.
/// </summary>
public record TicketAction(Guid DocumentId, Guid FlowActionId, Guid? RuleUserId);
