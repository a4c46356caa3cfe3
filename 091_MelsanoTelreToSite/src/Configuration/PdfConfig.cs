using Melsano.PdfService.Api;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// The "Pdf" section: default PDF marking layout (a subscription's own value wins) and PDF/A
/// conversion.
/// </summary>
public class PdfConfig
{
	public PdfMarkingPolicies MarkingPolicy { get; set; }
	public string? WatermarkBackgroundColor { get; set; }
	public double WatermarkBackgroundOpacity { get; set; }
	public double WhiteOverlayOpacity { get; set; }
	public double QRCodeSize { get; set; }
	public double? QRCodeMargin { get; set; }
	public double LeftMargin { get; set; }
	public double TopMargin { get; set; }
	public double RightMargin { get; set; }
	public double BottomMargin { get; set; }
	public PdfAConfig PdfA { get; set; } = new();
}

/// <summary>
/// PDF/A conversion of files to be signed: the profile produced and which input profiles are
/// accepted as they are.
/// </summary>
public class PdfAConfig
{
	public PdfAProfiles DefaultProfile { get; set; } = PdfAProfiles.PdfA3b;
	public PdfAProfileAcceptancePolicies ProfileAcceptancePolicy { get; set; }
	public bool AcceptNonPdfASignedFiles { get; set; }
}
