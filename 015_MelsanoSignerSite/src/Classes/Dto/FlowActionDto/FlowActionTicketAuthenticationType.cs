/*
 * Five ticket authentication types numbered from None 0, so SMS is 3 and Whatsapp is 4 here.
 */
namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto;

public enum FlowActionTicketAuthenticationType
{
    None, Application, Email, SMS, Whatsapp
}
