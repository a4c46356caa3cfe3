/*
 * Runs one stored document validation as a background job. Enqueue schedules RunAsync by id with
 * Hangfire's null cancellation token, and RunAsync wraps runAsync in the base job runner. runAsync
 * loads the validation with its front, back and QR code documents and its order and holder. It
 * hands the validation to the first registered handler whose Type matches, then saves the result.
 */
using Hangfire;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public class DocumentValidationJob : BaseJob
{
	private readonly EntitiesRepository entitiesRepository;
	private readonly IEnumerable<IDocumentValidationHandler> documentValidationHandlers;
	private readonly ITimeProvider timeProvider;

	public DocumentValidationJob(
		ILoggerFactory loggerFactory,
		IExecutionLocator executionLocator,
		EntitiesRepository entitiesRepository,
		IEnumerable<IDocumentValidationHandler> documentValidationHandlers,
		ITimeProvider timeProvider) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.documentValidationHandlers = documentValidationHandlers;
		this.timeProvider = timeProvider;
	}

	public static void Enqueue(IJobScheduler jobScheduler, Guid documentValidationId)
	{
		jobScheduler.Enqueue<DocumentValidationJob>(j => j.RunAsync(documentValidationId, JobCancellationToken.Null));
	}

	public Task RunAsync(Guid documentValidationId, IJobCancellationToken jct)
	{
		return base.RunAsync(documentValidationId.ToString(), jct, ct => runAsync(documentValidationId, ct), saveChanges: true);
	}

	private async Task runAsync(Guid documentValidationId, CancellationToken ct)
	{
		var documentValidation = await entitiesRepository.Context.DocumentValidations
			.Include(dv => dv.DocumentFront)
			.Include(dv => dv.DocumentBack)
			.Include(dv => dv.DocumentQRCode)
			.Include(dv => dv.Order)
			.ThenInclude(o => o.Holder)
			.FirstOrDefaultAsync(dv => dv.Id == documentValidationId, ct);

		// An unknown id only logs a warning; nothing is changed or saved.
		if (documentValidation == null)
		{
			Logger.LogWarning("Document validation {ValidationId} not found", documentValidationId);
			return;
		}

		// When several handlers share a Type, the first one in the injected sequence wins.
		var handler = documentValidationHandlers.FirstOrDefault(d => d.Type == documentValidation.Type);

		if (handler == null)
		{
			// Without a handler, the validation is closed as Skipped and stamped with the current
			// time, so it still gets saved below.
			Logger.LogWarning("No suitable validation provider found for document {DocumentType}", documentValidation.Type);
			documentValidation.Status = DocumentValidationStatus.Skipped;
			documentValidation.CompletedDate = timeProvider.Now;
		}
		else
		{
			await handler.ProcessAsync(documentValidation);
		}

		// Save changes to database
		await entitiesRepository.SaveChangesAsync();

		// Order.Number is readable here because runAsync included Order when loading.
		Logger.LogInformation("Document validation ({ValidationId}) completed for order {OrderNumber} with status {Status}",
			documentValidation.Id, documentValidation.Order.Number, documentValidation.Status);
	}
}
