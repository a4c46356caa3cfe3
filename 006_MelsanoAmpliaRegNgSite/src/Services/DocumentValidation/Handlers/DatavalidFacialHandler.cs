/*
 * Runs the Serpro DataValid facial check for a Brazilian order's holder. It loads the facial
 * biometric tied to the validation and sends it with the holder's CPF, name and birth date to the
 * Serpro facial service. The reply is then mapped to a validation status. Unlike the basic check,
 * a missing CNH makes the result Invalid, and when a CNH exists the face-match outcome decides the
 * status. After validation it records on the order whether the holder has a CNH; each event logs
 * face-match availability, probability and similarity and books one order transaction.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report;
using Melsano.SerproClient;
using Melsano.SerproClient.Api.PFFacialV4;
using Melsano.SerproClient.Api.Validation;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Threading.Tasks;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Handlers;

using DocumentValidation = Melsano.AmpliaRegNg.Site.Entities.DocumentValidation;

public class DatavalidFacialHandler : SerproHandlerBase<PFFacialV4Input, PFFacialResult>
{
	private readonly ISerproService serproService;
	private readonly RequestContext requestContext;
	private readonly EntitiesRepository entitiesRepository;
	private readonly DataValidReportGenerator reportGenerator;
	private readonly OrderTransactionService orderTransactionService;

	public DatavalidFacialHandler(BlobStorage blobStorage, ISerproService serproService, IOptions<SerproConfig> serproConfig, RequestContext requestContext, EntitiesRepository entitiesRepository, DataValidReportGenerator reportGenerator, ILogger<DatavalidFacialHandler> logger, FileNamesProvider fileNames, IStringLocalizer<ModelConverter> localizer, ITimeProvider timeProvider, OrderTransactionService orderTransactionService)
		: base(blobStorage, logger, fileNames, localizer, timeProvider, serproConfig)
	{
		this.serproService = serproService;
		this.requestContext = requestContext;
		this.entitiesRepository = entitiesRepository;
		this.reportGenerator = reportGenerator;
		this.orderTransactionService = orderTransactionService;
	}

	public override DocumentValidationTypes Type => DocumentValidationTypes.SerproDataValidFacial;

	public override bool SupportsStatusCheck => false;

	public override bool SupportsReportGeneration => true;

	protected override async Task<PFFacialV4Input> BuildSerproRequestAsync(DocumentValidation documentValidation, BrazilOrder brazilOrder, BrazilHolder brazilHolder)
	{
		// The biometric has to be loaded first because BuildFaceValidation turns it into the
		// BiometriaFacial part of the request. Validations queued by the basic handler carry the
		// source and file id chosen there.
		var biomet = await GetFacialBiometricAsync(documentValidation);

		PFFacialV4Input request = new PFFacialV4Input
		{
			Cpf = brazilHolder.Cpf,
			Validacao = new PFFacialValidation
			{
				Nome = brazilHolder.FullName,
				DataNascimento = brazilHolder.BirthDate,
				BiometriaFacial = BuildFaceValidation(biomet)
			}
		};

		// Same CIN rule as the basic request: the origin-document fields are filled only for CIN
		// holders and are sent as document type CNH.
		if (brazilHolder.IdentificationType == BrazilIdentificationTypes.Cin)
		{
			request.Validacao.TipoDocumentoOrigem = Melsano.SerproClient.Api.TipoDocumento.Cnh;
			request.Validacao.NumeroDocumentoOrigem = brazilHolder.Identification;
			request.Validacao.OrgaoExpedidorDocumentoOrigem = brazilHolder.IdentificationExpediter;
			request.Validacao.UfExpedidorDocumentoOrigem = brazilHolder.IdentificationFederativeUnit;
		}

		return request;
	}

	protected override async Task<Melsano.SerproClient.SerproResponse<PFFacialResult>> CallSerproServiceAsync(PFFacialV4Input request)
	{
		return await serproService.ValidatePfFacialV4Async(request);
	}

	protected override DocumentValidationStatus ValidateSerproResult(BrazilOrder order, PFFacialResult result, out string validationMessage)
	{
		// A null result gives Error and sets the order's response type to ExpiredOrError, as in
		// the basic handler.
		if (result == null)
		{
			validationMessage = "Erro ao consultar o titular. Resposta vazia.";
			order.DataValidResponseType = DataValidResponseTypes.ExpiredOrError;
			return DocumentValidationStatus.Error;
		}

		// Here a false CNHExiste gives Invalid, whereas the basic check returns Valid for the same
		// case; both record NoCnhRegistered on the order.
		if (result.CNHExiste == false)
		{
			validationMessage = "CPF não encontrado na base do Renach";
			order.DataValidResponseType = DataValidResponseTypes.NoCnhRegistered;
			return DocumentValidationStatus.Invalid;
		}

		// When a CNH is found, ValidateFaceMatch decides both the status and the message from the
		// facial part of the reply.
		return ValidateFaceMatch(order, result.BiometriaFacial, out validationMessage);
	}

	protected override Task PerformPostValidationSerproResultAsync(BrazilOrder order, PFFacialResult result)
	{
		// A null result leaves HolderHasCnh untouched. Otherwise the == true comparison makes the
		// flag true only when CNHExiste is true.
		if (result != null)
		{
			order.HolderHasCnh = result.CNHExiste == true;
		}

		return Task.CompletedTask;
	}

	protected override async Task GenerateReportInternalAsync(Stream outStream, DocumentValidation documentValidation, string validationData)
	{
		await reportGenerator.GenerateReportAsync(outStream, documentValidation, validationData);
	}

	protected override void AddValidationEventInternal(DocumentValidation documentValidation, object response, string details)
	{
		Melsano.SerproClient.SerproResponse<PFFacialResult> serproResponse = response as Melsano.SerproClient.SerproResponse<PFFacialResult>;
		// The as cast yields null for any other response type, and the null-conditional chains
		// turn each field into null. Probability is converted with ToString only when it is
		// present.
		entitiesRepository.AddEvent(requestContext.Agent, EventTypes.SerproDataValidFacialValidationPerformed, documentValidation.Order, details, new EventData
		{
			FaceValidationResponseAvailable = serproResponse?.Result?.BiometriaFacial?.Disponivel,
			FaceValidationProbability = serproResponse?.Result?.BiometriaFacial?.Probabilidade?.ToString(),
			FaceValidationSimilarity = serproResponse?.Result?.BiometriaFacial?.Similaridade
		});

		// One SerproDataValidFacial transaction is booked each time an event is added, whatever
		// the face-match outcome.
		orderTransactionService.AddOrderTransaction(documentValidation.Order, OrderTransactionSubtype.SerproDataValidFacial, 1);
	}
}
