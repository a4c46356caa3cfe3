/*
 * Submits documents to the Pro tier of Acertpix document analysis and lets the outcome be
 * collected later by polling. Submission goes through the inherited BuildRequestAsync and
 * DocumentoscopiaProService, leaves the validation in Processing, and logs an event and one Pro
 * order transaction unit. CheckStatusInternalAsync queries the service by validation Id and
 * forwards the analysis to AcertpixAnalysisProcessor tagged as DocumentoscopiaPro. Report
 * generation goes to the same AcertpixReportGenerator the Lite handler uses.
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
/// Handler for Acertpix Documentoscopia Pro validation
/// </summary>
public class AcertpixDocumentoscopiaProHandler : AcertpixDocumentoscopiaBaseHandler
{
    private readonly ILogger<AcertpixDocumentoscopiaProHandler> _logger;
    private readonly DocumentoscopiaProService _documentoscopiaProService;
    private readonly AcertpixAnalysisProcessor _analysisProcessor;
    private readonly AcertpixReportGenerator _reportGenerator;
    private readonly EntitiesRepository _entitiesRepository;
    private readonly RequestContext _requestContext;
    private readonly OrderTransactionService _orderTransactionService;

    /// <summary>
    /// The constructor takes a base-typed logger for the parent class and a Pro-typed logger that
    /// this class writes to.
    /// </summary>
    public AcertpixDocumentoscopiaProHandler(
        BlobStorage blobStorage,
        ILogger<AcertpixDocumentoscopiaBaseHandler> baseLogger,
        FileNamesProvider fileNames,
        IStringLocalizer<ModelConverter> localizer,
        IOptions<AcertpixConfig> acertpixConfig,
        ITimeProvider timeProvider,
        ILogger<AcertpixDocumentoscopiaProHandler> logger,
        DocumentoscopiaProService documentoscopiaProService,
        AcertpixAnalysisProcessor analysisProcessor,
        AcertpixReportGenerator reportGenerator,
        EntitiesRepository entitiesRepository,
        RequestContext requestContext,
        OrderTransactionService orderTransactionService)
        : base(blobStorage, baseLogger, fileNames, localizer, acertpixConfig, timeProvider)
    {
        _logger = logger;
        _documentoscopiaProService = documentoscopiaProService;
        _analysisProcessor = analysisProcessor;
        _reportGenerator = reportGenerator;
        _entitiesRepository = entitiesRepository;
        _requestContext = requestContext;
        _orderTransactionService = orderTransactionService;
    }

    /// <inheritdoc/>
    public override DocumentValidationTypes Type => DocumentValidationTypes.AcertpixDocumentoscopiaPro;

    /// <inheritdoc/>
    public override bool SupportsStatusCheck => true;

    /// <inheritdoc/>
    public override bool SupportsReportGeneration => true;

    /// <inheritdoc/>
    protected override async Task ProcessValidationInternalAsync(Entities.DocumentValidation documentValidation)
    {
        try
        {
            // The payload comes from the base handler's BuildRequestAsync; this class only chooses
            // which service receives it.
            var requestData = await BuildRequestAsync<EnviarAnaliseDTO>(documentValidation);
            var response = await _documentoscopiaProService.EnviarAnaliseAsync(requestData);

            // The Processing status is reached only when EnviarAnaliseAsync returns without
            // throwing, and the final verdict is applied later during the status check.
            documentValidation.Status = DocumentValidationStatus.Processing;
            // A successful submission records one event and one transaction unit here.
            AddValidationEventInternal(documentValidation, response);

            _logger.LogInformation("Acertpix Documentoscopia Pro validation started successfully for order {OrderId}",
                documentValidation.OrderId);
        }
        catch (AcertpixException ex)
        {
            // AcertpixException goes to the inherited handler, which decides the validation's
            // state; other exception types escape to the caller unchanged.
            HandleAcertpixException(documentValidation, ex);
        }
    }

    /// <inheritdoc/>
    protected override async Task CheckStatusInternalAsync(Entities.DocumentValidation documentValidation)
    {
        // The query key is the validation Id as a string, so status checks depend on that Id
        // staying the same between submission and polling.
        var response = await _documentoscopiaProService.ConsultarAnaliseAsync(documentValidation.Id.ToString());
        // Passing AcertpixServiceTypes.DocumentoscopiaPro lets the shared processor, which also
        // serves the Lite handler, know which product produced this analysis.
        await _analysisProcessor.ProcessAnalysisAsync(documentValidation, response.Analise, AcertpixServiceTypes.DocumentoscopiaPro);
    }

    /// <inheritdoc/>
    protected override async Task GenerateReportInternalAsync(Stream outStream, Entities.DocumentValidation documentValidation, string validationData)
    {
        await _reportGenerator.GenerateReportAsync(outStream, documentValidation, validationData);
    }

    /// <inheritdoc/>
    protected override void AddValidationEventInternal(Entities.DocumentValidation documentValidation, ApiResponseBase response, string details = null)
    {
        // A null response or null details still yields text: Status "OK" with details "x" gives
        // "Status: OK. x", and a null response gives "Status: . x".
        _entitiesRepository.AddEvent(_requestContext.Agent, EventTypes.AcertpixDocumentoscopiaProAttempt, documentValidation.Order, $"Status: {response?.Status}. {details ?? string.Empty}");
        // One Pro transaction unit is added per call, with no check for an earlier one on the same
        // order.
        _orderTransactionService.AddOrderTransaction(documentValidation.Order, OrderTransactionSubtype.AcertpixDocumentoscopiaPro, 1);
    }
}
