/*
 * Identifies the recurring jobs by fixed codes starting at 1, so zero is left unassigned.
 */
namespace Melsano.Amplia.Site.Jobs;

public enum RecurringJobs
{
    CheckCrls = 1,
    CleanupUsedOtps = 2,
    CheckStaleManagedCertificates = 3
}
