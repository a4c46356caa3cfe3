/*
 * Versioned JSON record of an ID scan decision: the action taken, whether acceptance was forced,
 * per-step validation results, strategies skipped for UX, and optional debug lines.
 */
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class FaceTecIdScanDecisionMetadata : IVersionedJsonStorageData
{
	/// <summary>
	/// The lists start empty, so callers can append without a null check.
	/// </summary>
	public List<FaceTecIdScanValidationStrategies> SkippedValidationStrategiesToImproveUX { get; set; } = [];
	public List<FaceTecIdScanValidationStepResult> Validations { get; set; } = [];
	public List<string> DebugInfo { get; set; } = [];
	public int GetVersion() => 1;

	public bool ForcedAcceptance { get; set; }
	public FaceTecIdScanDecisionActions Action { get; set; }
	public FaceTecBehaviorOverridesPostProcessingResult PostProcessingResult { get; set; }
}
