/*
 * Layout settings in read form, with the logo referenced by a TicketModel.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationVersionSettingsModel : BaseOrganizationVersionSettingsData
	{
		public TicketModel LogoTicket { get; set; }
	}
}
