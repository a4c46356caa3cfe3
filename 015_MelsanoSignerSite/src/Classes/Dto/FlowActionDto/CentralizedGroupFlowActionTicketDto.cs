/*
 * Group-wide counterpart of the single-document ticket, where Filter takes the document being
 * processed and only entries listed for that document can match.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto;

[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public class CentralizedGroupFlowActionTicketDto : FlowActionTicket
{
	public Guid DocumentGroupId { get; set; }
	public List<CentralizedGroupTicketParticipant>? Participants { get; set; }

	[JsonIgnore]
	public bool IsSingleLink
	{
		get { return Participants != null; }
	}

	/// <summary>
	/// Returns a lazy query, so the filtering runs on enumeration and reads Participants as it is
	/// at that time.
	/// </summary>
	public IEnumerable<DocumentParticipant> Filter(Guid documentId, IEnumerable<DocumentParticipant> participants)
	{
		if (IsSingleLink)
		{
			return participants.Where
			(
				p => Participants!.Any
				(
					t => t.DocumentId == documentId && p.Matches(t.FlowActionId, t.RuleUserId)
				)
			);
		}

		return participants.Where(p => p.IsOperatedBy(RecipientEmail!));
	}
}

/// <summary>
/// Adds the document id so one participant list can cover several documents in the group.
/// </summary>
public class CentralizedGroupTicketParticipant : CentralizedTicketParticipant
{
	public Guid DocumentId { get; set; }
}
