/*
 * Carries a post-processing outcome: the next step, override lists from before and after
 * processing, and an unexpected-step flag.
 */
using System.Collections.Generic;
using Melsano.TelreTo.Site.Classes;


namespace Melsano.TelreTo.Site.Services.FaceTec;

public class FaceTecBehaviorOverridesPostProcessingResult()
{
	public FaceTecV10PhotoIDScanNextStep NextStep { get; set; }
	/// <summary>
	/// Both lists start empty, not null, unless a caller assigns null.
	/// </summary>
	public List<FaceTecBehaviorOverrides> PreviousOverrides { get; set; } = [];
	public List<FaceTecBehaviorOverrides> AppliedOverrides { get; set; } = [];
	public bool UnexpectedNextStep { get; set; }
}
