/*
 * Record holding one flag, Ended, reported by batch enrollment processing.
 */
namespace Melsano.TelreTo.Site.Services.Bio;

public record BioEnrollmentBatchProcessingResult(
    bool Ended);
