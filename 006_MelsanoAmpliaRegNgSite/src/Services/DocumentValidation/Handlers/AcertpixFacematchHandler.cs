/*
 * Compares the front of an identity document with a facial biometric image through
 * FacematchService and settles the validation within one call, with no polling.
 * ProcessValidationInternalAsync loads both images and turns a PDF front page into JPEG when the
 * PDF service is configured. It then sends them with the holder's CPF. A returned response goes to
 * processSuccessfulResponseAsync, which checks the similarity against the configured threshold and
 * saves the response blob, and an AcertpixException goes to processFailedResponse. Both paths end
 * in addValidationEvent, which picks the event type and text from the resulting status, records
 * the event, adds a transaction only for the success event type and copies the text into Details.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Acertpix;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report;
using Melsano.PdfService.Client;
using Melsano.PdfService.Api.Conversion;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Handlers;

/// <summary>
/// Handler for Acertpix Facematch validation
/// </summary>
public class AcertpixFacematchHandler : BaseDocumentValidationHandler
{
    private readonly FacematchService _facematchService;
    private readonly AcertpixFacematchReportGenerator _reportGenerator;
    private readonly ILogger<AcertpixFacematchHandler> _logger;
    private readonly EntitiesRepository _entitiesRepository;
    private readonly RequestContext _requestContext;
    private readonly IPdfServiceClient _pdfServiceClient;
    private readonly Melsano.Abstractions.ITimeProvider _timeProvider;
    private readonly OrderTransactionService _orderTransactionService;

    // Similarity threshold for facial matching (percentage)
    private readonly int minSimilarityThreshold;

    /// <summary>
    /// Unlike the document-analysis handlers, this one derives from BaseDocumentValidationHandler
    /// and hands the base only the blob storage, logger, file names and localizer.
    /// </summary>
    public AcertpixFacematchHandler(
        BlobStorage blobStorage,
        FileNamesProvider fileNames,
        IStringLocalizer<ModelConverter> localizer,
        IOptions<AcertpixConfig> acertpixConfig,
        FacematchService facematchService,
        AcertpixFacematchReportGenerator reportGenerator,
        ILogger<AcertpixFacematchHandler> logger,
        EntitiesRepository entitiesRepository,
        RequestContext requestContext,
        IPdfServiceClient pdfServiceClient,
        Melsano.Abstractions.ITimeProvider timeProvider,
        OrderTransactionService orderTransactionService)
        : base(blobStorage, logger, fileNames, localizer)
    {
        _facematchService = facematchService;
        _reportGenerator = reportGenerator;
        _logger = logger;
        _entitiesRepository = entitiesRepository;
        _requestContext = requestContext;
        _pdfServiceClient = pdfServiceClient;
        _timeProvider = timeProvider;
        _orderTransactionService = orderTransactionService;
        // The threshold is read once when the handler is built, so every validation handled by
        // this instance is compared against the same number.
        minSimilarityThreshold = acertpixConfig.Value.Facematch.MinSimilarityThreshold;
    }

    /// <inheritdoc/>
    public override DocumentValidationTypes Type => DocumentValidationTypes.AcertpixFacematch;

    /// <inheritdoc/>
    public override bool SupportsStatusCheck => false; // Facematch returns immediate results

    /// <inheritdoc/>
    public override bool SupportsReportGeneration => true;

    /// <inheritdoc/>
    protected override async Task ProcessValidationInternalAsync(Entities.DocumentValidation documentValidation)
    {
        // The direct cast throws if the order is not a BrazilOrder, before any image is fetched or
        // any service is called; the cast is needed for the holder's CPF.
        var brazilOrder = (BrazilOrder)documentValidation.Order;

        var documentFrontContent = await GetDocumentContentAsync(documentValidation.DocumentFrontId);
        var facialBiometric = await GetFacialBiometricAsync(documentValidation);

        // The type is detected from the file's bytes rather than from a file name, so a PDF is
        // recognised whatever it was uploaded as.
        var docType = Classes.Util.GetMimeTypeByBytes(documentFrontContent);
        // When the PDF service is not configured, a PDF front is sent to Facematch unchanged as
        // PDF bytes.
        if (docType == "application/pdf" && _pdfServiceClient.IsConfigured())
        {
            _logger.LogInformation("Received PDF document, converting to JPEG");
            // Only page index 0 is rendered, so a multi-page PDF contributes just its first page
            // to the comparison.
            var convertRequest = new ConvertPdfPageToBitmapRequest()
            {
                InputBytes = documentFrontContent,
                PageIndex = 0,
                HighQuality = true,
                OutputFormat = PdfService.Api.BitmapFormats.Jpeg
            };

            // The converted stream is read fully into memory and disposed before the request is
            // built, so the request holds only the JPEG bytes.
            using (var convertedStream = await _pdfServiceClient.ConvertPdfPageToBitmapAsync(convertRequest))
            {
                // Converter a stream result para byte[]
                documentFrontContent = await StreamExtensions.ReadToEndAsync(convertedStream);
            }
        }

        // The validation Id string serves as the request key, the same form the other Acertpix
        // handlers use when they query status.
        var requestData = new EnviarAnaliseBiometriaDTO()
        {
            Chave = documentValidation.Id.ToString(),
            ImagemFrente = documentFrontContent,
            ImagemSelfie = facialBiometric,
            Cpf = brazilOrder.TypedHolder.Cpf
        };

        // Only the service call and the success handling are guarded; failures while fetching
        // images or converting the PDF propagate out before CompletedDate is set.
        try
        {
            var response = await _facematchService.EnviarAnaliseAsync(requestData);
            // A response with a similarity at or above the threshold is approved: with a threshold
            // of 80, 85.50 approves and 79.99 rejects, and a null similarity compares false and is
            // rejected.
            await processSuccessfulResponseAsync(documentValidation, response);
        }
        catch (AcertpixException ex)
        {
            // The exception message becomes the event text and, through addValidationEvent, the
            // validation's Details.
            processFailedResponse(documentValidation, ex.Message, brazilOrder);
        }
        // CompletedDate is stamped on both the success and the AcertpixException path, because the
        // result is final at this point.
        documentValidation.CompletedDate = _timeProvider.Now;
    }

    /// <summary>
    /// The report generator receives the validation data saved as DataBlobId in the success path.
    /// </summary>
    protected override async Task GenerateReportInternalAsync(Stream outStream, Entities.DocumentValidation documentValidation, string validationData)
    {
        await _reportGenerator.GenerateReportAsync(outStream, documentValidation, validationData);
    }

    /// <summary>
    /// Processes a successful facial match response
    /// </summary>
    /// <param name="documentValidation">The document validation to update</param>
    /// <param name="response">The facial match response</param>
    private async Task processSuccessfulResponseAsync(Entities.DocumentValidation documentValidation, BiometriaResponseDTO response)
    {
        // Determine validation result based on similarity threshold
        documentValidation.Status = (response.Similaridade >= minSimilarityThreshold)
            ? DocumentValidationStatus.Approved
            : DocumentValidationStatus.Rejected;

        // Save full response data for report generation
        documentValidation.DataBlobId = await this.SaveValidationDataAsync(response);

        // A null similarity is logged as empty, since the format call is skipped through the
        // null-conditional.
        _logger.LogInformation(
            "Acertpix Facematch validation completed with similarity {Similarity}% (threshold: {Threshold}%), status: {Status}",
            response.Similaridade?.ToString("F2"), minSimilarityThreshold, documentValidation.Status);

        addValidationEvent(documentValidation, response);
    }

    /// <summary>
    /// Processes a failed facial match response
    /// </summary>
    /// <param name="documentValidation">The document validation to update</param>
    /// <param name="message">The error message</param>
    /// <param name="brazilOrder">The order the document validation to update</param>
    private void processFailedResponse(Entities.DocumentValidation documentValidation, string message, BrazilOrder brazilOrder)
    {
        // Facematch has no later status check, so this error status is the final state for the
        // attempt.
        documentValidation.Status = DocumentValidationStatus.ProcessingError;

        _logger.LogWarning("Acertpix Facematch validation failed for order {OrderId}: Messages={Messages}",
            brazilOrder.Id, message);

        // Passing a null response means no similarity is attached and the error message becomes
        // the event details.
        addValidationEvent(documentValidation, null, message);
    }

    /// <summary>
    /// Records the attempt from the status already set on the validation, so it must run after
    /// processSuccessfulResponseAsync or processFailedResponse has assigned that status.
    /// </summary>
    private void addValidationEvent(Entities.DocumentValidation documentValidation, BiometriaResponseDTO response, string errorMessage = null)
    {
        // Approved and Rejected both map to the success event type and differ only in text.
        // ProcessingError uses the raw error message. The two callers in this class only set these
        // three statuses, so the default arm serves any other status.
        var (eventType, eventDetails) = documentValidation.Status switch
        {
            DocumentValidationStatus.Approved =>
                (EventTypes.AcertpixDocumentValidationSuccess, $"Validação Facematch da Acertpix bem-sucedida. Similaridade: {response?.Similaridade:F2}% (limiar: {minSimilarityThreshold}%)"),
            DocumentValidationStatus.Rejected =>
                (EventTypes.AcertpixDocumentValidationSuccess, $"Validação Facematch da Acertpix falhou. Similaridade: {response?.Similaridade:F2}% (limiar: {minSimilarityThreshold}%)"),
            DocumentValidationStatus.ProcessingError =>
                (EventTypes.AcertpixDocumentValidationFailed, errorMessage),
            _ =>
                (EventTypes.AcertpixDocumentValidationFailed, $"Validação Facematch da Acertpix falhou com status desconhecido: {documentValidation.Status}")
        };

        // AcertpixMotivoTexto stays null on the success path, where no error message is passed.
        var data = new EventData()
        {
            AcertpixProduct = "Facematch",
            AcertpixMotivoTexto = errorMessage
        };
        // Similarity is recorded only when a response with a similarity exists. The failure path passes null.
        if (response?.Similaridade != null)
        {
            // The similarity is stored as a float, so a value such as 85.5 keeps its percentage
            // scale rather than becoming a fraction.
            data.AcertpixSimilarity = (float)response.Similaridade;
        }

        _entitiesRepository.AddEvent(_requestContext.Agent, eventType, documentValidation.Order, eventDetails, data);

        // A transaction unit is added for both approved and rejected comparisons, but not when the
        // call ended in a ProcessingError.
        if (eventType == EventTypes.AcertpixDocumentValidationSuccess)
        {
            _orderTransactionService.AddOrderTransaction(documentValidation.Order, OrderTransactionSubtype.AcertpixFacematch, 1);
        }
        // Details receives the same text as the event, so after a failure it holds the exception
        // message.
        documentValidation.Details = eventDetails;
    }
}
