/*
 * The same layout settings, with the logo carried as a ticket.
 */
namespace Melsano.Signer.Api.Organizations {
	public class OrganizationPrinterFriendlySettingsModel : BaseOrganizationPrinterFriendlySettingsData {
		public TicketModel LogoTicket { get; set; }
	}

}
