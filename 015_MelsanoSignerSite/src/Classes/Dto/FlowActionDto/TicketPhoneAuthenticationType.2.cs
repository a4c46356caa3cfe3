/*
 * Phone channel for ticket authentication; SMS is 0 and so the default.
 */
namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto
{
    public enum TicketPhoneAuthenticationType
    {
        SMS,
        Whatsapp
    }
}
