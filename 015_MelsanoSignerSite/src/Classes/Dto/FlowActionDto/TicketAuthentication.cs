/*
 * Builds a reduced ticket that carries only the recipient contact and requester identity of
 * another ticket.
 */
namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto
{
    public sealed class TicketAuthentication : FlowActionTicket
    {
		public static TicketAuthentication? From(FlowActionTicket? ticket)
        {
			// A null ticket yields null rather than an empty authentication object.
			if (ticket == null) return null;

			// Only these five properties are copied.
			return new TicketAuthentication
			{
				RecipientEmail = ticket.RecipientEmail,
                RecipientPhone = ticket.RecipientPhone,
                PhoneAuthenticationType = ticket.PhoneAuthenticationType,
                RequesterApplicationId = ticket.RequesterApplicationId,
				RequesterUserId = ticket.RequesterUserId
			};
        }
    }
}
