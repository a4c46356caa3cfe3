/*
 * Printer-friendly layout settings for an organization: the summary box's size, leading, trailing
 * and page margin, and the logo's size and margins, all in centimeters, plus flags that show or
 * hide each.
 */
namespace Melsano.Signer.Api.Organizations {
	public abstract class BaseOrganizationPrinterFriendlySettingsData {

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

	/// <summary>
	/// Adds the logo, held as an upload, to the shared layout values.
	/// </summary>
	public class OrganizationPrinterFriendlySettingsData : BaseOrganizationPrinterFriendlySettingsData {
		public UploadModel Logo { get; set; }
	}
}
