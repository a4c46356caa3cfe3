/*
 * Two phone authentication types, where SMS is 0, unlike its value of 3 in
 * FlowActionTicketAuthenticationType.
 */
namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto;

public enum TicketPhoneAuthenticationType
{
    SMS, Whatsapp
}
