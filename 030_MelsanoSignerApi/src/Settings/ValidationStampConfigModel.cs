namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Validation stamp (signature summary) settings.
    /// </summary>
    public class ValidationStampConfigModel
    {
        public bool Enabled { get; set; }
        public bool AllowCustomization { get; set; }
        public bool AddSimplifiedManifest { get; set; }
        public bool EnableEditFlow { get; set; }
        public bool DisplayOriginalFileWhileDocumentNotConcluded { get; set; }
        public bool ShowSummaryRight { get; set; }
        public bool ShowLogo { get; set; }
        public double LogoHeightCentimeters { get; set; }
        public double LogoMarginBottomCentimeters { get; set; }
        public double LogoMarginRightCentimeters { get; set; }
        public double LogoWidthCentimeters { get; set; }
        public double SummaryHeightCentimeters { get; set; }
        public double SummaryLeadingCentimeters { get; set; }
        public double SummaryMarginToPageCentimeters { get; set; }
        public double SummaryTrailingCentimeters { get; set; }
    }
}
