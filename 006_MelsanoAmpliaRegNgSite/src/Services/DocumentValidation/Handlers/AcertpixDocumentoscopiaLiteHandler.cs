/*
 * Runs the Lite tier of Acertpix document analysis as a validation that is submitted first and
 * settled later by polling. ProcessValidationInternalAsync builds a request through the base
 * handler and submits it to DocumentoscopiaLiteService. It then leaves the validation in
 * Processing. A later CheckStatusInternalAsync fetches the analysis by validation Id and passes it
 * to the shared AcertpixAnalysisProcessor, which settles the outcome. Report output is delegated
 * to AcertpixReportGenerator, and a successful submission records an order event plus one order
 * transaction unit of the Lite subtype.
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
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Handlers;

/// <summary>
/// Handler for Acertpix Documentoscopia Lite validation
/// </summary>
public class AcertpixDocumentoscopiaLiteHandler : AcertpixDocumentoscopiaBaseHandler
{
    private readonly DocumentoscopiaLiteService _documentoscopiaLiteService;
    private readonly AcertpixAnalysisProcessor _analysisProcessor;
    private readonly AcertpixReportGenerator _reportGenerator;
    private readonly ILogger<AcertpixDocumentoscopiaLiteHandler> _logger;
    private readonly EntitiesRepository _entitiesRepository;
    private readonly RequestContext _requestContext;
    private readonly OrderTransactionService _orderTransactionService;

    /// <summary>
    /// Two loggers arrive here: the one typed for the base handler goes to the parent constructor,
    /// while this class writes its own messages through the Lite-typed logger.
    /// </summary>
    public AcertpixDocumentoscopiaLiteHandler(
        BlobStorage blobStorage,
        ILogger<AcertpixDocumentoscopiaBaseHandler> baseLogger,
        FileNamesProvider fileNames,
        IStringLocalizer<ModelConverter> localizer,
        IOptions<AcertpixConfig> acertpixConfig,
        ITimeProvider timeProvider,
        DocumentoscopiaLiteService documentoscopiaLiteService,
        AcertpixAnalysisProcessor analysisProcessor,
        AcertpixReportGenerator reportGenerator,
        ILogger<AcertpixDocumentoscopiaLiteHandler> logger,
        EntitiesRepository entitiesRepository,
        RequestContext requestContext,
        OrderTransactionService orderTransactionService)
        : base(blobStorage, baseLogger, fileNames, localizer, acertpixConfig, timeProvider)
    {
        _documentoscopiaLiteService = documentoscopiaLiteService;
        _analysisProcessor = analysisProcessor;
        _reportGenerator = reportGenerator;
        _logger = logger;
        _entitiesRepository = entitiesRepository;
        _requestContext = requestContext;
        _orderTransactionService = orderTransactionService;
    }

    /// <inheritdoc/>
    public override DocumentValidationTypes Type => DocumentValidationTypes.AcertpixDocumentoscopiaLite;

    /// <inheritdoc/>
    public override bool SupportsStatusCheck => true;

    /// <inheritdoc/>
    public override bool SupportsReportGeneration => true;

    /// <inheritdoc/>
    protected override async Task ProcessValidationInternalAsync(Entities.DocumentValidation documentValidation)
    {
        try
        {
            // The request DTO is built by the inherited BuildRequestAsync, so what the payload
            // carries comes from the base handler, not from this class.
            var requestData = await BuildRequestAsync<EnviarAnaliseDTO>(documentValidation);
            var response = await _documentoscopiaLiteService.EnviarAnaliseAsync(requestData);

            // Status becomes Processing only after the submission call returns; if that call
            // throws, this assignment is skipped and the catch below decides the state.
            documentValidation.Status = DocumentValidationStatus.Processing;
            // On this path the event and the transaction are recorded only after a successful
            // submission; the analysis result itself comes later through CheckStatusInternalAsync.
            AddValidationEventInternal(documentValidation, response);

            _logger.LogInformation("Acertpix Documentoscopia Lite validation started successfully for order {OrderId}",
                documentValidation.OrderId);
        }
        catch (AcertpixException ex)
        {
            // Only AcertpixException is caught and handed to the inherited handler; any other
            // exception leaves this method and reaches the caller.
            HandleAcertpixException(documentValidation, ex);
        }
    }

    /// <inheritdoc/>
    protected override async Task CheckStatusInternalAsync(Entities.DocumentValidation documentValidation)
    {
        // The analysis is looked up with the validation's Id rendered as a string, the same form
        // the Facematch handler uses as its request key.
        var response = await _documentoscopiaLiteService.ConsultarAnaliseAsync(documentValidation.Id.ToString());
        // The shared processor receives AcertpixServiceTypes.DocumentoscopiaLite alongside the
        // analysis; the Pro handler calls the same processor with its own service type.
        await _analysisProcessor.ProcessAnalysisAsync(documentValidation, response.Analise, AcertpixServiceTypes.DocumentoscopiaLite);
    }

    /// <inheritdoc/>
    protected override async Task GenerateReportInternalAsync(Stream outStream, Entities.DocumentValidation documentValidation, string validationData)
    {
        await _reportGenerator.GenerateReportAsync(outStream, documentValidation, validationData);
    }

    /// <inheritdoc/>
    protected override void AddValidationEventInternal(Entities.DocumentValidation documentValidation, ApiResponseBase response, string details = null)
    {
        // The event text tolerates a null response and null details: a response with Status "OK"
        // and no details gives "Status: OK. ", and a null response gives "Status: . ".
        _entitiesRepository.AddEvent(_requestContext.Agent, EventTypes.AcertpixDocumentoscopiaLiteAttempt, documentValidation.Order, $"Status: {response?.Status}. {details ?? string.Empty}");
        // Each call adds one transaction unit of the Lite subtype, so calling this twice for the
        // same validation counts it twice.
        _orderTransactionService.AddOrderTransaction(documentValidation.Order, OrderTransactionSubtype.AcertpixDocumentoscopiaLite, 1);
    }
}
