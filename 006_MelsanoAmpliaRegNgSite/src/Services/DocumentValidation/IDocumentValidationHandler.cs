/*
 * Declares a handler for one DocumentValidationTypes value. It processes a validation, can check
 * its status and can build a report, and the two Supports flags say which of those optional steps
 * apply.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation;

public interface IDocumentValidationHandler
{
    DocumentValidationTypes Type { get; }

    Task ProcessAsync(
        Entities.DocumentValidation documentValidation);

    Task CheckStatusAsync(
        Entities.DocumentValidation documentValidation);

    Task<(Stream Stream, string FileName, string MimeType)> GenerateReportAsync(
        Entities.DocumentValidation documentValidation);

    bool SupportsStatusCheck { get; }

    bool SupportsReportGeneration { get; }
}
