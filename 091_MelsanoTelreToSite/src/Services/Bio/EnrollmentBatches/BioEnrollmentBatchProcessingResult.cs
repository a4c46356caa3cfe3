/*
 * Reports whether batch processing ended, an optional delay before rescheduling, and suspended or
 * superseded flags.
 */
namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;
public record BioEnrollmentBatchProcessingResult(
    bool Ended, TimeSpan? RescheduleAfter = null, bool Suspended = false, bool Superseded = false);
