/*
 * Runs the basic Serpro DataValid check for a Brazilian order's holder. It builds a request from
 * the holder's CPF, name and birth date, sends it through the Serpro service, and maps the reply
 * to a validation status and a response type stored on the order. When the reply reports a CNH
 * record, it marks that on the order, picks a biometric source, saves a new facial validation for
 * the same order and enqueues a job for it, so a basic check that finds a CNH leads to a facial
 * check. Each validation event also logs the name-similarity scores, books one order transaction,
 * and hands report output to the report generator.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report;
using Melsano.SerproClient;
using Melsano.SerproClient.Api.PFBasicaV4;
using Melsano.SerproClient.Api.Validation;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Threading.Tasks;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Handlers;

using DocumentValidation = Melsano.AmpliaRegNg.Site.Entities.DocumentValidation;

public class DatavalidBasicHandler : SerproHandlerBase<PFBasicaV4Input, PFBasicaResult>
{
	private readonly ISerproService serproService;
	private readonly RequestContext requestContext;
	private readonly EntitiesRepository entitiesRepository;
	private readonly DataValidBasicReportGenerator reportGenerator;
	private readonly HolderRepository holderRepository;
	private readonly IJobScheduler jobScheduler;
	private readonly OrderTransactionService orderTransactionService;

	public DatavalidBasicHandler(BlobStorage blobStorage, ISerproService serproService, IOptions<SerproConfig> serproConfig, RequestContext requestContext, EntitiesRepository entitiesRepository, DataValidBasicReportGenerator reportGenerator, ILogger<DatavalidBasicHandler> logger, FileNamesProvider fileNames, IStringLocalizer<ModelConverter> localizer, ITimeProvider timeProvider, HolderRepository holderRepository, IJobScheduler jobScheduler, OrderTransactionService orderTransactionService)
		: base(blobStorage, logger, fileNames, localizer, timeProvider, serproConfig)
	{
		this.serproService = serproService;
		this.requestContext = requestContext;
		this.entitiesRepository = entitiesRepository;
		this.reportGenerator = reportGenerator;
		this.holderRepository = holderRepository;
		this.jobScheduler = jobScheduler;
		this.orderTransactionService = orderTransactionService;
	}

	public override DocumentValidationTypes Type => DocumentValidationTypes.SerproDataValidBasic;

	public override bool SupportsStatusCheck => false;

	public override bool SupportsReportGeneration => true;

	protected override Task<PFBasicaV4Input> BuildSerproRequestAsync(DocumentValidation documentValidation, BrazilOrder brazilOrder, BrazilHolder brazilHolder)
	{
		PFBasicaV4Input request = new PFBasicaV4Input
		{
			Cpf = brazilHolder.Cpf,
			Validacao = new PFBasicaValidation
			{
				Nome = brazilHolder.FullName,
				DataNascimento = brazilHolder.BirthDate
			}
		};

		// Only holders identified by a CIN get the origin-document fields. The document type sent
		// is CNH, with the holder's identification number, issuing body and issuing state as its
		// details; other identification types send only CPF, name and birth date.
		if (brazilHolder.IdentificationType == BrazilIdentificationTypes.Cin)
		{
			request.Validacao.TipoDocumentoOrigem = Melsano.SerproClient.Api.TipoDocumento.Cnh;
			request.Validacao.NumeroDocumentoOrigem = brazilHolder.Identification;
			request.Validacao.OrgaoExpedidorDocumentoOrigem = brazilHolder.IdentificationExpediter;
			request.Validacao.UfExpedidorDocumentoOrigem = brazilHolder.IdentificationFederativeUnit;
		}

		// Nothing here awaits, so the finished request is wrapped in an already completed task.
		return Task.FromResult(request);
	}

	protected override async Task<Melsano.SerproClient.SerproResponse<PFBasicaResult>> CallSerproServiceAsync(PFBasicaV4Input request)
	{
		return await serproService.ValidatePfBasicaV4Async(request);
	}

	protected override DocumentValidationStatus ValidateSerproResult(BrazilOrder order, PFBasicaResult result, out string validationMessage)
	{
		// A null result is the only case reported as Error here, and it also sets the order's
		// response type to ExpiredOrError.
		if (result == null)
		{
			validationMessage = "Erro ao consultar o titular. Resposta vazia.";
			order.DataValidResponseType = DataValidResponseTypes.ExpiredOrError;
			return DocumentValidationStatus.Error;
		}

		// A CPF with no CNH still counts as Valid in this basic check. The order's response type
		// records NoCnhRegistered, and no facial follow-up is created for it.
		if (!result.CNHExiste)
		{
			validationMessage = "CPF não encontrado na base do Renach";
			order.DataValidResponseType = DataValidResponseTypes.NoCnhRegistered;
			return DocumentValidationStatus.Valid;
		}

		// When a CNH exists, the order's response type is left as it was.
		validationMessage = "CPF encontrado na base do Renach";
		return DocumentValidationStatus.Valid;
	}

	protected override async Task PerformPostValidationSerproResultAsync(BrazilOrder order, PFBasicaResult result)
	{
		// A null result leaves HolderHasCnh unchanged and creates no facial validation.
		if (result == null)
		{
			return;
		}

		order.HolderHasCnh = result.CNHExiste;

		// With a CNH on record, a SerproDataValidFacial validation is created for the same order.
		// It carries the biometric source and file id that GetBiometricAsync chose.
		if (result.CNHExiste)
		{
			(BiometricSource bioSource, Guid? bioDataFileId) = await GetBiometricAsync(order);
			DocumentValidation facialDocumentValidation = DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, null, null, null, bioSource, bioDataFileId, DocumentValidationTypes.SerproDataValidFacial);
			entitiesRepository.Context.Add(facialDocumentValidation);
			// The new row is saved before the job is enqueued, so the Id passed to the job already
			// exists in the database when the job is scheduled.
			await entitiesRepository.Context.SaveChangesAsync();

			DocumentValidationJob.Enqueue(jobScheduler, facialDocumentValidation.Id);
		}
	}

	protected override async Task GenerateReportInternalAsync(Stream outStream, DocumentValidation documentValidation, string validationData)
	{
		await reportGenerator.GenerateReportAsync(outStream, documentValidation, validationData);
	}

	protected override void AddValidationEventInternal(DocumentValidation documentValidation, object response, string details)
	{
		// The as cast gives null for any object that is not a SerproResponse<PFBasicaResult>. The
		// null-conditional chains then make every event field null instead of throwing.
		Melsano.SerproClient.SerproResponse<PFBasicaResult> serproResponse = response as Melsano.SerproClient.SerproResponse<PFBasicaResult>;
		entitiesRepository.AddEvent(requestContext.Agent, EventTypes.SerproDataValidBasicValidationPerformed, documentValidation.Order, details, new EventData
		{
			BasicValidationSuccess = serproResponse?.Result?.CNHExiste,
			BasicValidationNameSimilarityRFB = serproResponse?.Result?.RFB?.NomeSimilaridade,
			BasicValidationNameSimilarityCNH = serproResponse?.Result?.CNH?.NomeSimilaridade
		});
		// One SerproDataValidBasic transaction is booked each time an event is added, whatever the
		// validation outcome.
		orderTransactionService.AddOrderTransaction(documentValidation.Order, OrderTransactionSubtype.SerproDataValidBasic, 1);
	}

	/// <summary>
	/// Prefers the bio-data blob stored on the order: with NorletraPSBioDataBlobId set, the result
	/// is (BrazilOrder, that Guid) and no holder lookup runs. Otherwise it uses the holder photo
	/// for the order number and returns (HolderFile, null) when no photo is found.
	/// </summary>
	private async Task<(BiometricSource bioSource, Guid? bioDataFileId)> GetBiometricAsync(BrazilOrder order)
	{
		if (order.NorletraPSBioDataBlobId != null)
		{
			return (BiometricSource.BrazilOrder, order.NorletraPSBioDataBlobId.Value);
		}

		HolderFile photo = await holderRepository.SelectPhotoByOrderNumberAsync(order.Number);

		return (BiometricSource.HolderFile, photo?.Id);
	}
}
