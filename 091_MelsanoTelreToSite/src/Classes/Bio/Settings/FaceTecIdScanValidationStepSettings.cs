namespace Melsano.TelreTo.Site.Classes.Bio.Settings;

/// <summary>
/// Configuration for one FaceTec ID-Check validation step's weighted score.
/// </summary>
public class FaceTecIdScanValidationStepSettings
{
	/// <summary>
	/// The weighted score the step must reach.
	/// </summary>
	public double PassThreshold { get; set; }

	/// <summary>
	/// The step's weight per validation strategy.
	/// </summary>
	public Dictionary<FaceTecIdScanValidationStrategies, double> Weights { get; set; }
}
