/*
 * Manages the document validations attached to an order. DefineAndSaveOrderValidationsAsync first
 * discards stale validations and then has the Brazil service define new ones.
 * RunOrderValidationsAsync marks the pending validations Scheduled and enqueues one background job
 * for each. Status checks, reports and the digital CNH pre-validation are each routed to the
 * IDocumentValidationHandler registered for the validation's type. Only BrazilOrder is supported;
 * other order kinds get a logged warning. The class shares the injected dbContext and repo, so
 * entity changes made by one step are persisted by whichever save runs next.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation;

/// <summary>
/// Throws exceptions of type ApiException
/// </summary>
public class DocumentValidationService
{
	private BrazilDocumentValidatorService brazilService;

	private ILogger<DocumentValidationService> logger;

	private IOptions<GeneralConfig> generalConfig;

	/// <summary>
	/// Document validation handlers
	/// </summary>
	private IEnumerable<IDocumentValidationHandler> validationHandlers;

	private AppDbContext dbContext;

	private EntitiesRepository repo;

	private RequestContext requestCtx;

	private DocumentValidationRepository validationRepository;

	private IJobScheduler jobScheduler;

	private OrderTransactionService orderTransactionService;

	public DocumentValidationService(BrazilDocumentValidatorService brazilDocumentValidatorService, ILogger<DocumentValidationService> logger, IOptions<GeneralConfig> generalConfig,
		IEnumerable<IDocumentValidationHandler> validationHandlers, AppDbContext dbContext, EntitiesRepository entitiesRepository, RequestContext requestContext, DocumentValidationRepository documentValidationRepository,
		IJobScheduler jobScheduler, OrderTransactionService orderTransactionService)
	{
		brazilService = brazilDocumentValidatorService;
		this.logger = logger;
		this.generalConfig = generalConfig;
		this.validationHandlers = validationHandlers;
		this.dbContext = dbContext;
		this.repo = entitiesRepository;
		this.requestCtx = requestContext;
		this.validationRepository = documentValidationRepository;
		this.jobScheduler = jobScheduler;
		this.orderTransactionService = orderTransactionService;
	}

	/// <summary>
	/// Clearing and defining share a single SaveChangesAsync, so removals and new validations are
	/// stored together. A non-Brazil order still has its validations cleared and saved; only a
	/// warning is logged.
	/// </summary>
	public async Task DefineAndSaveOrderValidationsAsync(Order order, bool hasBiometricChanges = true)
	{
		if (!order.Type.ValidationsStepEnabled)
		{
			return;
		}

		await clearOrderValidationsAsync(order, hasBiometricChanges);

		switch (order)
		{
			case BrazilOrder _:
				await brazilService.DefineValidationsAsync((BrazilOrder)order);
				break;

			default:
				logger.LogWarning("No document validation service available for order: {OrderType}", order);
				break;
		}

		await dbContext.SaveChangesAsync();
	}

	public async Task RunOrderValidationsAsync(Order order)
	{
		if (!order.Type.ValidationsStepEnabled)
		{
			return;
		}

		// The validations are loaded with detached: false so that the status edits below are
		// written by repo.SaveChangesAsync.
		var validations = await validationRepository.ListByOrderAsync(order, detached: false);

		var pendingValidations = validations
			.Where(v => v.Status == DocumentValidationStatus.Pending && !v.RequiresManualApproval)
			.ToList();

		if (pendingValidations.Count == 0)
		{
			return;
		}

		// clearOrderValidationsAsync reads this flag to decide whether to record a
		// DocumentValidationReset event.
		order.DocumentValidationEverRunned = true;
		repo.AddEvent(requestCtx.Agent, EventTypes.DocumentValidationQueued, order);

		// Each run adds exactly one transaction with quantity 1, however many validations are
		// scheduled.
		orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.DocumentValidation, 1);

		foreach (var validation in pendingValidations)
		{
			validation.Status = DocumentValidationStatus.Scheduled;
		}

		// Saving happens before enqueuing so jobs find the Scheduled status and the ids already
		// stored. If the save throws, no job is enqueued.
		await repo.SaveChangesAsync();

		foreach (var validation in pendingValidations)
		{
			DocumentValidationJob.Enqueue(jobScheduler, validation.Id);
		}
	}

	/// <summary>
	/// Returns false for any order that is not a BrazilOrder.
	/// </summary>
	public bool CanValidatePreValidationDigitalCnh(Order order)
	{
		return order is BrazilOrder brazilOrder && brazilService.CanValidatePreValidationDigitalCnh(brazilOrder);
	}

	public async Task<Entities.DocumentValidation?> ValidatePreValidationDigitalCnhAsync(Order order, HolderFile digitalCnh)
	{
		// This is a direct cast, so a non-Brazil order throws InvalidCastException. Callers are
		// expected to check CanValidatePreValidationDigitalCnh first.
		var brazilOrder = (BrazilOrder)order;
		var validation = await brazilService.CreatePreValidationDigitalCnhValidationAsync(brazilOrder, digitalCnh);

		if (validation == null)
		{
			return null;
		}

		// Nothing is saved here. Any handler failure, including a NotSupportedException from
		// getHandler, is caught and becomes the Error status, and the validation is still
		// returned.
		validation.Order = order;
		validation.Status = DocumentValidationStatus.Scheduled;

		try
		{
			// There might be other types of validation, so we need to get the specific handler
			var handler = getHandler(validation.Type);
			await handler.ProcessAsync(validation);
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "Failed to validate the pre-validation digital CNH of order {OrderId}", order.Id);
			validation.Status = DocumentValidationStatus.Error;
		}

		return validation;
	}

	/// <summary>
	/// Rule for what gets removed. DigitalCnh is kept unless its status is Error. AcertpixLiveness
	/// is removed on Error or when hasBiometricChanges is true. Every other type is removed, except
	/// a FromPreValidation validation in RequiresManualApproval, which survives when
	/// hasBiometricChanges is false.
	/// </summary>
	private async Task clearOrderValidationsAsync(Order order, bool hasBiometricChanges)
	{
		order.RemoveCompletedValidationStep(OrderValidationSteps.DocumentValidations);

		var validationsToBeRemoved = order.DocumentValidations.Where(dv => dv.Type != DocumentValidationTypes.DigitalCnh
			&& dv.Type != DocumentValidationTypes.AcertpixLiveness && (!dv.FromPreValidation || dv.Status != DocumentValidationStatus.RequiresManualApproval || hasBiometricChanges)).ToList();

		// If the Digital CNH pre-validation validation fails with Error status we want to
		// create the Bureau CNH Document validations again so the clerk can use it
		var digitalCnhPreValidation = order.DocumentValidations.FirstOrDefault(dv => dv.Type == DocumentValidationTypes.DigitalCnh);

		if (digitalCnhPreValidation != null && digitalCnhPreValidation.Status == DocumentValidationStatus.Error)
		{
			validationsToBeRemoved.Add(digitalCnhPreValidation);
		}

		var acertpixValidation = order.DocumentValidations.FirstOrDefault(dv => dv.Type == DocumentValidationTypes.AcertpixLiveness);

		if (acertpixValidation != null && (acertpixValidation.Status == DocumentValidationStatus.Error || hasBiometricChanges))
		{
			validationsToBeRemoved.Add(acertpixValidation);
		}

		// Entries are removed both from the context and from the in-memory collection, so the
		// definition step that follows sees only the kept validations.
		dbContext.RemoveRange(validationsToBeRemoved);

		order.DocumentValidations = order.DocumentValidations.Except(validationsToBeRemoved).ToList();

		// The reset event is logged only if validation has run at least once for this order.
		if (order.DocumentValidationEverRunned)
		{
			repo.AddEvent(requestCtx.Agent, EventTypes.DocumentValidationReset, order);
		}
	}

	/// <summary>
	/// Checks the status of a validation within the external API.
	///
	/// If the external API has finished processing the validation, updates the database with the new status.
	/// </summary>
	/// <param name="documentValidation">
	/// Document validation to check. This entity must have its `Order` property set and populated
	/// </param>
	public async Task CheckStatusValidationAsync(Entities.DocumentValidation documentValidation)
	{
		// Throws NotSupportedException when no handler is registered for the type.
		var handler = getHandler(documentValidation.Type);
		await handler.CheckStatusAsync(documentValidation);
	}

	/// <summary>
	/// Generates a document validation report as a PDF
	/// </summary>
	/// <param name="documentValidation">Document validation.</param>
	/// <returns>PDF stream, file name and content type</returns>
	public async Task<(Stream pdfStream, string filename, string contentType)> GenerateDocumentValidationReportAsync(Entities.DocumentValidation documentValidation)
	{
		var validationHandler = getHandler(documentValidation.Type);

		// The default culture context wraps the awaited report generation, so dates and numbers in
		// the report follow the configured culture. It is disposed once the result is returned.
		using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
		{
			var (stream, filename, contentType) = await validationHandler.GenerateReportAsync(documentValidation);
			return (stream, filename, contentType);
		}
	}

	private IDocumentValidationHandler getHandler(DocumentValidationTypes validationType)
	{
		// If several handlers share a type, the first one in enumeration order wins.
		return validationHandlers.FirstOrDefault(h => h.Type == validationType) ?? throw new NotSupportedException($"No handler found for validation type: {validationType}");
	}

	// THIS WILL NOT SAVE THE MODEL

	public IEnumerable<Guid> RequireExpertReviewValidation(Order order, Entities.DocumentValidation documentValidation)
	{
		if (!order.Type.ValidationsStepEnabled)
		{
			return new List<Guid>();
		}

		if (documentValidation.Status == DocumentValidationStatus.RequiresManualApproval)
		{
			throw new ApiException(
				ErrorCodes.BAD_PARAMETERS,
				$"Cannot start manual validation for {documentValidation.Id} (Order {order.Id}) because it's already on {DocumentValidationStatus.RequiresManualApproval} status"
			);
		}

		switch (order)
		{
			case BrazilOrder _:
				{
					return brazilService.RequireExpertReviewValidation((BrazilOrder)order, documentValidation);
				}

			default:
				logger.LogWarning("No document validation service available for order: {OrderType}", order);
				return new List<Guid>();
		}
	}
}
