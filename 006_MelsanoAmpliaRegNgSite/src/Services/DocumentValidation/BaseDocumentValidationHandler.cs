/*
 * Provides the shared plumbing for document validation handlers: public entry points wrap or gate
 * protected hooks that subclasses implement. ProcessAsync logs around the subclass's validation
 * and marks the entity Failed before rethrowing any error. CheckStatusAsync and
 * GenerateReportAsync throw NotSupportedException unless the matching capability flag is true.
 * Report generation reads JSON from the same blob folder that SaveValidationDataAsync writes to,
 * keyed by DataBlobId, and renders it into a PDF stream. Helper methods load the facial biometric
 * and document bytes from blob storage, logging failures and rethrowing them.
 */
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation;

/// <summary>
/// Base implementation for document validation handlers
/// </summary>
public abstract class BaseDocumentValidationHandler : IDocumentValidationHandler
{
    /// <summary>
    /// Used only to look up the format pattern for report file names.
    /// </summary>
    private readonly FileNamesProvider _fileNames;
    /// <summary>
    /// Looked up by the validation type's enum name to give a readable name for the report file.
    /// </summary>
    private readonly IStringLocalizer<ModelConverter> _localizer;

    protected readonly ILogger Logger;

    /// <summary>
    /// Gets the validation type this handler supports
    /// </summary>
    public abstract DocumentValidationTypes Type { get; }

    /// <summary>
    /// Indicates if this validation supports status checking
    /// </summary>
    public abstract bool SupportsStatusCheck { get; }

    /// <summary>
    /// Indicates if this validation supports report generation
    /// </summary>
    public abstract bool SupportsReportGeneration { get; }

    protected BaseDocumentValidationHandler(
        BlobStorage blobStorage,
        ILogger logger,
        FileNamesProvider fileNames,
        IStringLocalizer<ModelConverter> localizer)
    {
        _fileNames = fileNames;
        _localizer = localizer;

        Logger = logger;
        BlobStorage = blobStorage;
    }

    protected BlobStorage BlobStorage { get; }

    /// <summary>
    /// Internal implementation of validation processing
    /// </summary>
    protected abstract Task ProcessValidationInternalAsync(Entities.DocumentValidation documentValidation);

    /// <summary>
    /// Internal implementation of status checking (only called if SupportsStatusCheck is true)
    /// </summary>
    protected virtual Task CheckStatusInternalAsync(Entities.DocumentValidation documentValidation)
    {
        // A subclass that returns true from SupportsStatusCheck must also override this, or
        // CheckStatusAsync passes its flag check and still throws here.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Internal implementation of report generation (only called if SupportsReportGeneration is true)
    /// </summary>
    protected virtual Task GenerateReportInternalAsync(Stream outStream, Entities.DocumentValidation documentValidation, string validationData)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Processes a document validation request
    /// </summary>
    public async Task ProcessAsync(Entities.DocumentValidation documentValidation)
    {
        try
        {
            // This line is inside the try, so if Order is null the resulting exception also marks
            // the validation Failed.
            Logger.LogInformation("Starting {ValidationType} validation for document {DocumentId} on order {OrderNumber}", Type, documentValidation.Id, documentValidation.Order.Number);

            await ProcessValidationInternalAsync(documentValidation);
            Logger.LogInformation("Completed {ValidationType} validation for document {DocumentId} with status {Status}", Type, documentValidation.Id, documentValidation.Status);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error processing {ValidationType} validation for document {DocumentId}", Type, documentValidation.Id);
            // Only the in-memory entity is changed here; `throw;` rethrows the original exception
            // with its stack trace.
            documentValidation.Status = DocumentValidationStatus.Failed;
            throw;
        }
    }

    /// <summary>
    /// Checks the status of a pending validation
    /// </summary>
    public virtual Task CheckStatusAsync(Entities.DocumentValidation documentValidation)
    {
        if (!SupportsStatusCheck)
        {
            throw new NotSupportedException($"Status check is not supported for validation type {Type}");
        }

        return CheckStatusInternalAsync(documentValidation);
    }

    /// <summary>
    /// Generates a report for the validation
    /// </summary>
    public virtual async Task<(Stream Stream, string FileName, string MimeType)> GenerateReportAsync(Entities.DocumentValidation documentValidation)
    {
        if (!SupportsReportGeneration)
        {
            throw new NotSupportedException($"Report generation is not supported for validation type {Type}");
        }

        // Without a data blob id there is nothing to render, so this fails with an API error code
        // rather than a storage error.
        if (!documentValidation.DataBlobId.HasValue)
        {
            throw new ApiException(ErrorCodes.ReportGenerationFailed, "Document validation report data not found");
        }

        // The nullable Guid's ToString gives the Guid text here because HasValue was checked
        // above.
        var validationData = await BlobStorage.GetStringAsync(BlobStorageFolders.DocumentValidationData, documentValidation.DataBlobId.ToString());
        // The stream is not disposed here; the caller owns the returned stream.
        var stream = new MemoryStream();
        await GenerateReportInternalAsync(stream, documentValidation, validationData);
        // The subclass leaves the position at the end of what it wrote, so without this rewind a
        // caller reading the stream would get no bytes.
        stream.Seek(0, SeekOrigin.Begin);

        var typeName = _localizer[documentValidation.Type.ToString()];

        // Placeholder {0} in the configured pattern is replaced by the localized type name; the
        // MIME type is always PDF, whatever the subclass wrote.
        return (stream, string.Format(_fileNames.Value.DocumentValidationReport, typeName), "application/pdf");
    }

    /// <summary>
    /// Gets a facial biometric from storage based on the source type
    /// </summary>
    protected async Task<byte[]> GetFacialBiometricAsync(Entities.DocumentValidation documentValidation)
    {
        // Both the source and the reference id must be set; this guard is outside the try, so it
        // is not logged.
        if (documentValidation.BiometricSource == null || documentValidation.BiometricReferenceId == null)
        {
            throw new InvalidOperationException("Facial biometric is required for this validation type.");
        }

        try
        {
            // An unknown source throws NotSupportedException, which the catch below logs and
            // rethrows like any storage failure.
            return documentValidation.BiometricSource switch
            {
                BiometricSource.HolderFile => await BlobStorage.GetAsync(BlobStorageFolders.HolderFiles, documentValidation.BiometricReferenceId.Value),
                BiometricSource.NorletraPSBio => await getNorletraPSBioBiometricAsync(documentValidation.BiometricReferenceId.Value),
                _ => throw new NotSupportedException(),
            };
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve facial biometric for document validation {DocumentId} from source {Source}", documentValidation.Id, documentValidation.BiometricSource);
            throw;
        }
    }

    private async Task<byte[]> getNorletraPSBioBiometricAsync(Guid referenceId)
    {
        // Reads the stored JSON for this reference id, deserializes it, and takes the first body
        // part whose type is Face.
        var content = await BlobStorage.GetStringAsync(BlobStorageFolders.NorletraPSBioData, referenceId);
        var data = JsonConvert.DeserializeObject<BiometricsData>(content);
        var faceBodyPart = data?.BodyParts?.FirstOrDefault(bp => bp.BodyPart == BodyPartTypes.Face);

        // Covers empty or null JSON, a missing body-part list, no Face entry, and a Face entry
        // without data.
        if (faceBodyPart?.Data == null)
        {
            throw new InvalidOperationException("No facial biometric data found in NorletraPSBio data.");
        }

        return faceBodyPart.Data;
    }

    /// <summary>
    /// Gets document content from storage
    /// </summary>
    protected async Task<byte[]> GetDocumentContentAsync(Guid? documentId)
    {
        // The null check comes before the try, so a missing id is thrown without being logged.
        if (documentId == null)
        {
            throw new InvalidOperationException("Document ID cannot be null.");
        }

        try
        {
            return await BlobStorage.GetAsync(BlobStorageFolders.HolderFiles, documentId.Value);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to retrieve document content for ID {DocumentId}", documentId);
            throw;
        }
    }

    /// <summary>
    /// Stores validation data as a blob
    /// </summary>
    protected async Task<Guid> SaveValidationDataAsync<T>(T data)
    {
        // A new Guid per call, so each save writes a new blob; GenerateReportAsync finds it only
        // if this id ends up in DataBlobId.
        var blobId = Guid.NewGuid();

        // Indented JSON, so the stored blob is human-readable.
        var content = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);

        await BlobStorage.PutStringAsync(BlobStorageFolders.DocumentValidationData, blobId.ToString(), content);

        return blobId;
    }
}
