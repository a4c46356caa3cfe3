/*
 * Ticket payload for a batch of flow actions on behalf of one user; JSON serialization drops every
 * null member, so unset optional fields are left out of the output.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto
{
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class BatchFlowActionTicketDto : FlowActionTicket
	{
		public Guid UserId { get; set; }
		public List<TicketAction>? FlowActions { get; set; }
		public Guid? DocumentGroupId { get; set; }
		public CentralizedTicketOrigin? CentralizedOrigin { get; set; }
		public bool? DigitalSignatureOnly { get; set; }
	}
}
