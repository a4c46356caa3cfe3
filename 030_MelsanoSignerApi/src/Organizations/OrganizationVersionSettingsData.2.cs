/*
 * Page layout settings in centimeters for a summary block and a logo, plus flags for summary
 * placement and logo display. The abstract base is shared by this request form, which adds an
 * uploaded logo, and OrganizationVersionSettingsModel.
 */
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

	public class OrganizationVersionSettingsData : BaseOrganizationVersionSettingsData
	{
		public UploadModel Logo { get; set; }
	}
}
