/*
 * Layout options for printer-friendly output, exposed as
 * AppConfigurationModel.PrinterFriendlyConfig; every size and margin is a double in centimetres.
 */
namespace Melsano.Signer.Api.Settings
{
    public class PrinterFriendlyConfigModel
    {
        public bool AllowCustomization { get; set; }
        public bool ShowSummaryRight { get; set; }
        /// <summary>
        /// Summary block geometry; any value left unset reads as 0.
        /// </summary>
        public double SummaryHeightCentimeters { get; set; }
        public double SummaryLeadingCentimeters { get; set; }
        public double SummaryTrailingCentimeters { get; set; }
        public double SummaryMarginToPageCentimeters { get; set; }
        /// <summary>
        /// Logo size and margins, in the same centimetre units, alongside the ShowLogo flag.
        /// </summary>
        public double LogoWidthCentimeters { get; set; }
        public double LogoHeightCentimeters { get; set; }
        public double LogoMarginRightCentimeters { get; set; }
        public double LogoMarginBottomCentimeters { get; set; }
        public bool ShowLogo { get; set; }
    }
}
