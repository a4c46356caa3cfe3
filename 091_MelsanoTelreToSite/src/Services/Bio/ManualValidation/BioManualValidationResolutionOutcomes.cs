/*
 * BackToPending is explicitly 0, so a default value of this enum reads as BackToPending, and the
 * other outcomes follow as 1 to 3.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.Bio.ManualValidation;

/// <summary>
/// Outcome of resolving a manual validation.
/// </summary>
public enum BioManualValidationResolutionOutcomes {
    BackToPending = 0,
    Approved,
    Rejected,
    Conflicted
}
