/*
 * Abstract base holding layout values for a summary block and a logo, with sizes and margins as
 * doubles in centimetres plus show flags. The output model adds a logo ticket, while
 * OrganizationVersionSettingsData adds an UploadModel instead.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Organizations
{
	public abstract class BaseOrganizationVersionSettingsData
	{
		public bool ShowSummaryRight { get; set; }
		public double SummaryHeightCentimeters { get; set; }
		public double SummaryLeadingCentimeters { get; set; }
		public double SummaryTrailingCentimeters { get; set; }
		public double SummaryMarginToPageCentimeters { get; set; }
		public double LogoWidthCentimeters { get; set; }
		public double LogoHeightCentimeters { get; set; }
		public double LogoMarginRightCentimeters { get; set; }
		public double LogoMarginBottomCentimeters { get; set; }
		public bool ShowLogo { get; set; }
	}

	public class OrganizationVersionSettingsModel : BaseOrganizationVersionSettingsData
	{
		public TicketModel LogoTicket { get; set; }
	}
}
