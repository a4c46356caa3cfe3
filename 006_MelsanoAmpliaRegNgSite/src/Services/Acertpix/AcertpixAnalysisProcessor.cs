using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Webhooks.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services.Acertpix;
using DocumentValidation = Melsano.AmpliaRegNg.Site.Entities.DocumentValidation;

/// <summary>
/// Handles document validation processing logic and internal status mapping.
/// This class encapsulates all domain logic for processing Acertpix validation results.
/// </summary>
public class AcertpixAnalysisProcessor
{
    private readonly ILogger<AcertpixAnalysisProcessor> logger;
    private readonly EntitiesRepository entitiesRepository;
    private readonly BlobStorage blobStorage;
    private readonly DocumentValidationRepository documentValidationRepository;
    private readonly RequestContext requestContext;
    private readonly ITimeProvider timeProvider;

    /// <summary>
    /// Constructs a new validation processor instance.
    /// </summary>
    public AcertpixAnalysisProcessor(
        ILogger<AcertpixAnalysisProcessor> logger,
        EntitiesRepository entitiesRepository,
        BlobStorage blobStorage,
        DocumentValidationRepository documentValidationRepository,
        RequestContext requestContext,
        ITimeProvider timeProvider)
    {
        this.logger = logger;
        this.entitiesRepository = entitiesRepository;
        this.blobStorage = blobStorage;
        this.documentValidationRepository = documentValidationRepository;
        this.requestContext = requestContext;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Processes validation details and updates the document validation entity.
    /// Retrieves validation from repository using the validation key from analysis.
    /// </summary>
    public async Task<DocumentValidation> ProcessAnalysisAsync(AnaliseResponse analysis, AcertpixServiceTypes serviceType)
    {
        // Find validation by Acertpix validation key (Guid from Chave property)
        var validationKey = Guid.Parse(analysis.Chave);
        // Guid.Parse above throws when Chave is null or not a GUID, so a malformed key fails the
        // call instead of returning null.
        var documentValidation = await documentValidationRepository.SelectByIdAsync(validationKey, DocumentValidationIncludes.RegistrationAuthority | DocumentValidationIncludes.ActiveVideoConference | DocumentValidationIncludes.Holder);

        // An unknown key is only logged, and callers get null back instead of an exception.
        if (documentValidation == null)
        {
            logger.LogWarning("Document validation not found for Acertpix key {validationKey}", analysis.Chave);
            return null;
        }

        await ProcessAnalysisAsync(documentValidation, analysis, serviceType);

        return documentValidation;
    }

    /// <summary>
    /// Processes analysis response and updates the document validation entity.
    /// </summary>
    public async Task ProcessAnalysisAsync(DocumentValidation documentValidation, AnaliseResponse analysis, AcertpixServiceTypes serviceType)
    {
        // Order is dereferenced here, so the validation passed in must have its Order loaded or
        // this throws.
        logger.LogInformation(
            "Processing Acertpix analysis {AnalysisId} with status {Status} for order {OrderNumber}",
            analysis.Id, analysis.Status, documentValidation.Order.Number);

        // Determine internal status based on the analysis status and service type
        var internalStatus = getInternalStatus(documentValidation, analysis, serviceType);

        // Skip if the analysis has not reached a result yet
        if (internalStatus == DocumentValidationStatus.Processing || internalStatus == DocumentValidationStatus.Pending)
            return;

        // Save raw payload to blob storage
        // Create webhook payload structure
        var webhookPayload = new AcertpixWebhookPayload
        {
            Analise = analysis,
            Produto = serviceType
        };

        // Status must be set before processValidationResult runs, because that method chooses the
        // event from documentValidation.Status.
        documentValidation.Status = internalStatus;
        // Each processed result gets a fresh blob id, so reprocessing writes a new blob and
        // repoints DataBlobId; the earlier blob is not removed here.
        var blobId = Guid.NewGuid();
        documentValidation.DataBlobId = blobId;
        // The blob is written before SaveChangesAsync, so a failed save leaves a blob that no
        // saved row refers to.
        await blobStorage.PutStringAsync(BlobStorageFolders.DocumentValidationData, blobId.ToString(), JsonConvert.SerializeObject(webhookPayload));

        // Process validation result and add event
        processValidationResult(documentValidation, analysis, serviceType);

        // One save persists status, blob id, event, completion date and details together.
        await entitiesRepository.SaveChangesAsync();

        logger.LogInformation(
            "Analysis {AnalysisId} processed successfully",
            analysis.Id);
    }

    /// <summary>
    /// Processes validation result and adds appropriate event to order.
    /// </summary>
    private void processValidationResult(DocumentValidation documentValidation, AnaliseResponse analysis, AcertpixServiceTypes serviceType)
    {
        // Confirm is recorded with the Approved event type. Error and any other status fall to the
        // default and are recorded as Declined, with the raw status and analysis id in the text.
        var (eventType, details) = documentValidation.Status switch
        {
            DocumentValidationStatus.Approved => (
                EventTypes.DocumentValidationApproved,
                "Documento validado com sucesso."),

            DocumentValidationStatus.Declined => (
                EventTypes.DocumentValidationDeclined,
                $"Validação do documento rejeitada. Motivo: {analysis.MotivoTexto}"),

            DocumentValidationStatus.Confirm => (
                EventTypes.DocumentValidationApproved,
                $"Confirmação da validação do documento necessária. {analysis.MotivoTexto}"),

            _ => (
                EventTypes.DocumentValidationDeclined,
                $"Erro na validação Acertpix. Status: {analysis.Status}, ID da análise: {analysis.Id}")
        };

        // Create event data
        var eventData = new EventData
        {
            AcertpixAnaliseId = analysis.Id,
            AcertpixStatus = analysis.Status,
            AcertpixStatusName = documentValidation.Status.ToString(),
            AcertpixProduct = serviceType.ToString()
        };

        // An empty reason is left out of the event data instead of being stored as an empty value.
        if (!string.IsNullOrEmpty(analysis.MotivoTexto))
        {
            eventData.AcertpixMotivoTexto = analysis.MotivoTexto;
        }

        // Add event to order
        entitiesRepository.AddEvent(requestContext.Agent, eventType, documentValidation.Order, details, eventData);

        // Update validation completed date and details
        documentValidation.CompletedDate = timeProvider.Now;
        documentValidation.Details = details;
    }

    /// <summary>
    /// Maps Acertpix API status to an internal <see cref="DocumentValidationStatus"/> enum value.
    /// </summary>
    private DocumentValidationStatus getInternalStatus(DocumentValidation documentValidation, AnaliseResponse analysis, AcertpixServiceTypes serviceType)
    {
        // An unmapped service type yields Error, which is not skipped, so it is stored and
        // recorded as a declined event.
        return serviceType switch
        {
            AcertpixServiceTypes.DocumentoscopiaPro => getProStatus(analysis.Status),
            AcertpixServiceTypes.DocumentoscopiaScore => getScoreStatus(analysis.Status),
            AcertpixServiceTypes.DocumentoscopiaLite => getLiteStatus(documentValidation, analysis.Status),
            AcertpixServiceTypes.Lite => getLiteStatus(documentValidation, analysis.Status),
            _ => DocumentValidationStatus.Error,
        };
    }

    /// <summary>
    /// Maps Acertpix API status code to internal status (Documentoscopia Score).
    /// </summary>
    private DocumentValidationStatus getScoreStatus(int? status)
    {
        // A null or unlisted code maps to Error. For example, 15 gives Approved, and 3 gives Error
        // here but Declined under the Pro mapping.
        return status switch
        {
            0 or 1 or 2 or 21 => DocumentValidationStatus.Processing,
            15 => DocumentValidationStatus.Approved,
            12 or 30 => DocumentValidationStatus.Declined,
            13 or 14 => DocumentValidationStatus.Confirm,
            _ => DocumentValidationStatus.Error,
        };
    }

    /// <summary>
    /// Maps Acertpix API status code to internal status (Documentoscopia Pro).
    /// </summary>
    private DocumentValidationStatus getProStatus(int? status, bool fallbackToScoreStatus = false)
    {
        // Code 99 counts as processing only in this mapping. With the fallback, codes not listed
        // here go through the Score mapping. For example, 15 gives Approved and 3 still gives
        // Declined.
        return status switch
        {
            0 or 1 or 2 or 21 or 99 => DocumentValidationStatus.Processing,
            4 => DocumentValidationStatus.Approved,
            3 => DocumentValidationStatus.Declined,
            5 => DocumentValidationStatus.Confirm,
            _ => fallbackToScoreStatus ? getScoreStatus(status) : DocumentValidationStatus.Error,
        };
    }

    /// <summary>
    /// Maps Acertpix API status code to internal status (Lite).
    /// </summary>
    private DocumentValidationStatus getLiteStatus(DocumentValidation documentValidation, int? status)
    {
        // When expert review is required, the Pro codes take priority and the Score codes are a
        // fallback. Otherwise only Score codes apply.
        return documentValidation.RequiresExpertReview ? getProStatus(status, true) : getScoreStatus(status);
    }
}
