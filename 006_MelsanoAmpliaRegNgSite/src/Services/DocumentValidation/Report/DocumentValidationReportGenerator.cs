using Microsoft.Extensions.Localization;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PdfPTable = iTextSharp.text.pdf.PdfPTable;
using PdfCopy = iTextSharp.text.pdf.PdfCopy;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report;
using DocumentValidation = Melsano.AmpliaRegNg.Site.Entities.DocumentValidation;

/// <summary>
/// Shared base for document validation reports. It appends the document images and loads the facial
/// biometric image.
/// </summary>
public abstract class DocumentValidationReportGenerator : BaseReportGenerator
{
    protected DocumentValidationReportGenerator(ICustomizableAssetLoader customizableAssetLoader, IOptions<GeneralConfig> generalConfig, IStringLocalizer localizer,
        Microsoft.Extensions.Logging.ILogger logger, BlobStorage blobStorage, AppDbContext dbContext)
        : base(customizableAssetLoader, generalConfig, localizer, logger, blobStorage, dbContext) { }

    /// <summary>
    /// Adds document images to the PDF copy. Adds front, back, QR code, and biometric images if available.
    /// </summary>
    protected async Task AddDocumentImagesAsync(PdfCopy pdfCopy, DocumentValidation documentValidation)
    {
        // Add front document image if available
        if (documentValidation.DocumentFrontId != null)
            await AddDocumentFileAsync(pdfCopy, documentValidation.DocumentFront, "Documento - Frente");

        // Add back document image if available
        if (documentValidation.DocumentBackId != null)
            await AddDocumentFileAsync(pdfCopy, documentValidation.DocumentBack, "Documento - Verso");

        // Add QR Code image if available
        if (documentValidation.DocumentQRCodeId != null)
            await AddDocumentFileAsync(pdfCopy, documentValidation.DocumentQRCode, "Documento - QR Code");

        // Add biometric image if available
        if (documentValidation.BiometricReferenceId != null)
        {
            // The biometric page is added only when bytes are found. A NorletraPSBio record without a
            // facial photo is skipped.
            if (await GetFacialBiometricAsync(documentValidation) is { } biometricData)
            {
                await AddDocumentFileAsync(pdfCopy, biometricData, "Biometria Facial");
            }
        }
    }

    /// <summary>
    /// Gets the facial biometric data from the document validation.
    /// </summary>
    protected async Task<byte[]?> GetFacialBiometricAsync(DocumentValidation documentValidation)
    {
        // Precondition: BiometricReferenceId is set, because both branches dereference it.
        if (documentValidation.BiometricSource == BiometricSource.HolderFile)
        {
            return await BlobStorage.GetAsync(BlobStorageFolders.HolderFiles, documentValidation.BiometricReferenceId!.Value);
        }
        else if (documentValidation.BiometricSource == BiometricSource.NorletraPSBio)
        {
            string biometryJson = await BlobStorage.GetStringAsync(BlobStorageFolders.NorletraPSBioData, documentValidation.BiometricReferenceId!.Value);
            BiometricsData biometricData = JsonConvert.DeserializeObject<BiometricsData>(biometryJson)!;
            // Only the first facial photo is used. null is returned when the record has none.
            return biometricData.BodyParts.FirstOrDefault(bp => bp.BodyPart == BodyPartTypes.FacialPhoto)?.Data;
        }

        // Any other biometric source throws instead of returning null.
        throw new NotSupportedException();
    }
}
