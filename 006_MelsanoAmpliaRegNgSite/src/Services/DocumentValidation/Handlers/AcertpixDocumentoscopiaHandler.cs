/*
 * Runs SerproValidDocumentoscopiaScore validations through the Acertpix score service. Processing
 * builds an EnviarAnaliseScoreDTO through the base class, sends it, marks the validation
 * Processing and records an event. If the send throws AcertpixException, the validation is handed
 * to the base error handler. A status check queries the analysis by the validation Id and passes
 * the returned analysis to the analysis processor, and report generation goes to the Acertpix
 * report generator. Every event this handler records also adds an order transaction.
 */
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Services.Acertpix;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report;
using System.IO;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Handlers;

using DocumentValidation = Melsano.AmpliaRegNg.Site.Entities.DocumentValidation;

/// <summary>
/// Handler for Acertpix documentoscopia score validation (SerproValidDocumentoscopiaScore).
/// </summary>
public class AcertpixDocumentoscopiaHandler : AcertpixDocumentoscopiaBaseHandler
{
    /// <summary>
    /// Sends new score analyses and queries their state.
    /// </summary>
    private readonly DocumentoscopiaScoreService _documentoscopiaScoreService;
    private readonly AcertpixAnalysisProcessor _analysisProcessor;
    private readonly AcertpixReportGenerator _reportGenerator;
    private readonly ILogger<AcertpixDocumentoscopiaHandler> _logger;
    private readonly EntitiesRepository _entitiesRepository;
    private readonly RequestContext _requestContext;
    private readonly OrderTransactionService _orderTransactionService;

    public AcertpixDocumentoscopiaHandler(
        BlobStorage blobStorage,
        ILogger<AcertpixDocumentoscopiaBaseHandler> baseLogger,
        FileNamesProvider fileNames,
        IStringLocalizer<ModelConverter> localizer,
        IOptions<AcertpixConfig> acertpixConfig,
        ITimeProvider timeProvider,
        DocumentoscopiaScoreService documentoscopiaScoreService,
        AcertpixAnalysisProcessor analysisProcessor,
        AcertpixReportGenerator reportGenerator,
        ILogger<AcertpixDocumentoscopiaHandler> logger,
        EntitiesRepository entitiesRepository,
        RequestContext requestContext,
        OrderTransactionService orderTransactionService)
        : base(blobStorage, baseLogger, fileNames, localizer, acertpixConfig, timeProvider)
    {
        _documentoscopiaScoreService = documentoscopiaScoreService;
        _analysisProcessor = analysisProcessor;
        _reportGenerator = reportGenerator;
        _logger = logger;
        _entitiesRepository = entitiesRepository;
        _requestContext = requestContext;
        _orderTransactionService = orderTransactionService;
    }

    /// <summary>
    /// These members identify the validation type this handler serves, and they allow status checks
    /// and report generation for it.
    /// </summary>
    public override DocumentValidationTypes Type => DocumentValidationTypes.SerproValidDocumentoscopiaScore;
    public override bool SupportsStatusCheck => true;
    public override bool SupportsReportGeneration => true;

    protected override async Task ProcessValidationInternalAsync(DocumentValidation documentValidation)
    {
        // Only AcertpixException is caught here, so any other exception, such as
        // NotSupportedException for a non-Brazil order, propagates to the caller.
        try
        {
            // Build request using base class method
            var request = await BuildRequestAsync<EnviarAnaliseScoreDTO>(documentValidation);

            // Send request via service
            var response = await _documentoscopiaScoreService.EnviarAnaliseAsync(request);

            // Update validation status
            documentValidation.Status = DocumentValidationStatus.Processing;
            // The status is set to Processing only after EnviarAnaliseAsync returns, so a failed
            // send leaves the validation in Error instead. The response is passed along so that
            // its status appears in the event text.
            AddValidationEventInternal(documentValidation, response);

            _logger.LogInformation("Acertpix Documentoscopia Score validation started successfully for order {OrderId}",
                documentValidation.OrderId);
        }
        catch (AcertpixException ex)
        {
            HandleAcertpixException(documentValidation, ex);
        }
    }

    protected override async Task CheckStatusInternalAsync(DocumentValidation documentValidation)
    {
        // The key matches the Chave set in BuildRequestAsync. Nothing is caught here, so a failed
        // query propagates to the caller.
        var response = await _documentoscopiaScoreService.ConsultarAnaliseAsync(documentValidation.Id.ToString());
        await _analysisProcessor.ProcessAnalysisAsync(documentValidation, response.Analise, AcertpixServiceTypes.DocumentoscopiaScore);
    }

    protected override async Task GenerateReportInternalAsync(Stream outStream, DocumentValidation documentValidation, string validationData)
    {
        // Passes the stored validation data through unchanged.
        await _reportGenerator.GenerateReportAsync(outStream, documentValidation, validationData);
    }

    protected override void AddValidationEventInternal(DocumentValidation documentValidation, ApiResponseBase response, string? details = null)
    {
        // response?.Status allows the null response sent from the error path. For example, a null
        // response with details "X" gives the text "Status: . X".
        _entitiesRepository.AddEvent(
            _requestContext.Agent,
            EventTypes.DocumentValidation,
            documentValidation.Order,
            $"Status: {response?.Status}. {details ?? string.Empty}");
        // The transaction is added on every call, including the failure path in
        // HandleAcertpixException, so a failed send also records a transaction.
        _orderTransactionService.AddOrderTransaction(documentValidation.Order, OrderTransactionSubtype.AcertpixDocumentValidation);
    }
}
