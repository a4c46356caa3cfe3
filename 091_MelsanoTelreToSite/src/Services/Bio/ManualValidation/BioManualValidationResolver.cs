using System;
using System.Collections.Generic;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;

namespace Melsano.TelreTo.Site.Services.Bio.ManualValidation;

/// <summary>
/// Pure (database-free) resolution of a manual validation's status from the
/// verdicts recorded so far.
/// </summary>
public static class BioManualValidationResolver {

		/// <summary>
		/// Collapses the verdicts on a manual validation into a resolution outcome.
		/// Takes the manager conflict resolution settings, the role of the analysis
		/// just registered and the real verdicts recorded so far, in chronological
		/// order, the one just registered last, and returns the resolution's outcome.
		/// </summary>
		public static BioManualValidationResolutionOutcomes Resolve(
				BioManualValidationManagerConflictResolutionSettings managerConflictResolution,
				BioManualValidationRoles role, IReadOnlyList<BioManualValidationAnalysisOutcomes> realVerdicts) {
				// An empty list has no latest verdict to resolve.
				if (realVerdicts is null  ||  realVerdicts.Count == 0)
						throw new ArgumentException("realVerdicts must include at least the verdict just registered.", nameof(realVerdicts));
				var latest = realVerdicts[realVerdicts.Count - 1];

				// Manager path: the manager's verdict alone decides.
				if( role == BioManualValidationRoles.Manager ) {
						// Any verdict other than Approved, including NotSure, rejects on the
						// manager path.
						return latest == BioManualValidationAnalysisOutcomes.Approved
								? BioManualValidationResolutionOutcomes.Approved
								: BioManualValidationResolutionOutcomes.Rejected;
				}

				// Analyst path, manager conflict resolution disabled: any
				// rejection rejects, two approvals approve, the first approval
				// goes back to pending.
				if( !managerConflictResolution.Enabled ) {
						// NotSure counts as a rejection here, because only Approved avoids this
						// branch.
						if( latest != BioManualValidationAnalysisOutcomes.Approved )
								return BioManualValidationResolutionOutcomes.Rejected;
						// This checks only the count, not the earlier verdicts, so it relies on
						// any earlier rejection having already ended the validation.
						return (realVerdicts.Count >= 2)
								? BioManualValidationResolutionOutcomes.Approved
								: BioManualValidationResolutionOutcomes.BackToPending;
				}

				// Analyst path, manager conflict resolution enabled.
				if( realVerdicts.Count < 2 )
						return BioManualValidationResolutionOutcomes.BackToPending;
				// Only the last two verdicts are compared; any earlier verdicts have no effect
				// here.
				var previous = realVerdicts[realVerdicts.Count - 2];
				// With NotSureEscalatesToManager off, a NotSure verdict falls through and counts
				// as not approved, so two NotSure verdicts reject and NotSure against an approval
				// conflicts.
				if( managerConflictResolution.NotSureEscalatesToManager
						&&  (previous == BioManualValidationAnalysisOutcomes.NotSure
						     ||  latest == BioManualValidationAnalysisOutcomes.NotSure) )
						return BioManualValidationResolutionOutcomes.Conflicted;
				bool approved1 = previous == BioManualValidationAnalysisOutcomes.Approved;
				bool approved2 = latest == BioManualValidationAnalysisOutcomes.Approved;
				if( approved1  &&  approved2 )
						return BioManualValidationResolutionOutcomes.Approved;
				if( !approved1  &&  !approved2 )
						return BioManualValidationResolutionOutcomes.Rejected;
				return BioManualValidationResolutionOutcomes.Conflicted;
		}

		/// <summary>
		/// Maps a resolution outcome to the manual validation's status column. The
		/// status is derived from the outcome, never by reading verdicts.
		/// </summary>
		public static BioManualValidationStatuses MapResolutionToValidationStatus(
				BioManualValidationResolutionOutcomes outcome, bool hasOpenSiblingAnalysis, bool isSessionEnded) {
				switch( outcome ) {
				case BioManualValidationResolutionOutcomes.BackToPending:
						// While another analysis is open the validation stays InAnalysis,
						// otherwise it goes back to Pending.
						return hasOpenSiblingAnalysis
								? BioManualValidationStatuses.InAnalysis
								: BioManualValidationStatuses.Pending;
				case BioManualValidationResolutionOutcomes.Conflicted:
						// A conflict hands the validation to a manager, so it is refused while
						// another analysis of it is still open rather than resolved over that
						// analysis.
						if( hasOpenSiblingAnalysis )
								throw new ApiException(ErrorCodesV2.PendingExternalAnalysisMustBeAbandoned, "A manual validation cannot become Conflicted while another analysis of it is still open.");
						return BioManualValidationStatuses.Conflicted;
				// An ended session overrides both final outcomes, so a verdict that arrives late
				// never marks the validation Approved or Rejected.
				case BioManualValidationResolutionOutcomes.Approved:
				case BioManualValidationResolutionOutcomes.Rejected:
						// Once the session has ended the validation is abandoned.
						if( isSessionEnded )
								return BioManualValidationStatuses.Abandoned;
						return outcome == BioManualValidationResolutionOutcomes.Approved
								? BioManualValidationStatuses.Approved
								: BioManualValidationStatuses.Rejected;
				// This guards against outcome values added later that this switch does not map.
				default:
						throw new InvalidOperationException($"Unhandled manual validation resolution outcome '{outcome}'.");
				}
		}
}
