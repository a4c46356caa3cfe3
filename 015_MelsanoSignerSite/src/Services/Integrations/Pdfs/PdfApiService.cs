using Microsoft.Extensions.Options;
using Melsano.PdfService.Client;
using Melsano.PdfService.Api.Conversion;
using Melsano.PdfService.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Services.Integrations.Pdfs.Models;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;


namespace Melsano.Signer.Site.Services.Integrations.Pdfs;


public class PdfApiService
{
    private readonly IOptions<PdfConfig> pdfConfig;
    private readonly IPdfServiceClient pdfServiceClient;
    private readonly ExceptionBuilder exceptionBuilder;
    private readonly ILogger<PdfApiService> logger;

    public PdfApiService(
        IOptions<PdfConfig> pdfConfig,
        IPdfServiceClient pdfServiceClient,
        ExceptionBuilder exceptionBuilder,
        ILogger<PdfApiService> logger
    )
    {
        this.pdfConfig = pdfConfig;
        this.pdfServiceClient = pdfServiceClient;
        this.exceptionBuilder = exceptionBuilder;
        this.logger = logger;
    }


    /// <summary>
    /// Convert a PDF document to PDF/A format using the PDF microservice.
    /// The PDF will be converted to the given profile, or to the configured default profile when none is given.
    /// </summary>
    /// <param name="sourceFolder">Source blob storage folder</param>
    /// <param name="sourceBlobId">Source blob identifier</param>
    /// <param name="destinationFolder">Destination blob storage folder</param>
    /// <param name="removeExistingSignatures">If true, existing signatures will be removed before conversion</param>
    /// <param name="strictProfileValidation">If true, the resulting document must match the requested profile</param>
    /// <param name="profile">PDF/A conversion profile to use</param>
    /// <returns><see cref="PdfAConversionResult"/> containing conversion result and created document metadata when conversion succeeds.</returns>
    public async Task<PdfAConversionResult> ConvertPdfAsync(
        BlobStorageFolders sourceFolder, 
        string sourceBlobId, 
        BlobStorageFolders destinationFolder,
        bool removeExistingSignatures = false,
        bool strictProfileValidation = false,
        PdfAProfiles? profile = null,
        CancellationToken ct = default)
    {
        // A fresh identifier per call means the output never overwrites an existing blob; it is
        // only reported back when the service actually creates the output.
        var destinationBlobId = Guid.NewGuid();
        // An explicit profile wins over the configured default, and the same resolved value drives
        // conversion and the strict check.
        var resolvedProfile = profile ?? pdfConfig.Value.DefaultPdfAProfile;

        // In strict mode the input is validated against the resolved profile too, so an input only
        // counts as acceptable when it matches that profile; otherwise input validation has no
        // profile set.
        var response = await pdfServiceClient.ConvertToPdfAAsync(new ConvertToPdfARequest()
        {
            InputBlob = new BlobReference()
            { 
                Folder = sourceFolder.ToString(), 
                Name = sourceBlobId 
            },
            OutputBlob = new BlobReference()
            {
                Folder = destinationFolder.ToString(),
                Name = destinationBlobId.ToString()
            },
            InputValidation = new ConvertToPdfAInputValidationOptions
            {
                Profile = strictProfileValidation ? resolvedProfile : null
            },
            Profile = resolvedProfile,
            RemoveExistingSignatures = removeExistingSignatures
        }, ct);

        // When no output was created, the input's validation result is checked, so an input that
        // is already compliant passes without conversion.
        var validation = response.OutputCreated ? response.OutputValidation : response.InputValidation;
        // A missing validation result counts as non-compliant, as does an explicit false.
        if (validation?.IsCompliant != true)
        {
            logger.LogError(
                "PDF/A non-compliance detected for blob {BlobId}. Validation result: {ValidationResult}",
                sourceBlobId,
                validation);
            throw exceptionBuilder.Api(ErrorCodes.PdfAValidationFailedAfterConversion);
        }

        // Profile matching is enforced only in strict mode; otherwise any compliant profile is
        // accepted and reported back.
        if (strictProfileValidation && validation.Profile != resolvedProfile)
        {
            logger.LogError(
                "PDF/A profile mismatch for blob {BlobId}. Expected: {ExpectedProfile}, Detected: {DetectedProfile}",
                sourceBlobId,
                resolvedProfile,
                validation?.Profile);
            throw exceptionBuilder.Api(ErrorCodes.PdfAProfileForPdfANotAccepted);
        }

        // ConvertedBlobId stays null when the input was used as is, so callers keep the source
        // blob in that case.
        return new PdfAConversionResult
        {
            Converted = response.OutputCreated,
            ConvertedBlobId = response.OutputCreated ? destinationBlobId : null,
            PdfAProfile = validation?.Profile
        };
    }
}
