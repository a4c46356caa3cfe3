namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto;

/// <summary>
/// A flow action of a document group with the e-mail address it was sent to and whether it is
/// released (no longer waiting for an earlier step).
/// </summary>
public record GroupTicketAction(TicketAction Action, string EmailAddress, bool IsReleased);
