/*
 * Five ticket authentication types; None comes first, so it is the default value 0.
 */
namespace Melsano.Signer.Site.Classes.Dto.FlowActionDto
{
    public enum FlowActionTicketAuthenticationType
    {
        None,
        Application,
        Email,
        SMS,
        Whatsapp
    }
}
