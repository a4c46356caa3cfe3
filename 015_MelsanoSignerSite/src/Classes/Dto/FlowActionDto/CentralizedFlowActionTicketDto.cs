/*
 * Ticket for one document that narrows a participant list: when Participants is set it keeps
 * entries matching a listed flow action and rule user, otherwise it keeps those operated by the
 * ticket's recipient email.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CentralizedFlowActionTicketDto : FlowActionTicket
    {
        public Guid DocumentId { get; set; }
        public List<CentralizedTicketParticipant>? Participants { get; set; }

        /// <summary>
        /// Excluded from JSON, so only the Participants list it derives from is serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsSingleLink
        {
            get { return Participants != null; }
        }

        public List<DocumentParticipant> Filter(IEnumerable<DocumentParticipant> participants)
        {
            if (IsSingleLink)
            {
                // ToList makes the result a snapshot taken when Filter is called.
                return participants.Where
                (
                    p => Participants!.Any
                    (
                        t => p.Matches(t.FlowActionId, t.RuleUserId)
                    )
                ).ToList();
            }

            // Reached only when Participants is null, and RecipientEmail is then assumed to be
            // non-null.
            return participants.Where(p => p.IsOperatedBy(RecipientEmail!)).ToList();
        }
	}

    public class CentralizedTicketParticipant
    {
        public Guid FlowActionId { get; set; }
        public Guid? RuleUserId { get; set; }
    }
}
