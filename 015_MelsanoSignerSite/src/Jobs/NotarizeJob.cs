/*
 * Imports a finished document into the external signer service for the notary type configured on
 * it, then completes notarization locally. RunAsync hands runAsync to the base job runner, keyed
 * by the document id. runAsync loads the document and its attachments, picks the matching notary
 * entry from NotarizeConfig, and builds a SignerClient authenticated with that notary's
 * application key. If validating the document key remotely fails, buildImportRequestAsync uploads
 * the original, signed, envelope-part and attachment files and assembles one
 * ImportDocumentRequest, which is sent as a single-item batch. CompleteNotarizationAsync runs only
 * after validation succeeds or the import reports no rejected documents.
 */
using Hangfire;
using Melsano.RestClient;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Client;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs;

/// <summary>
/// Job for notarizing documents
/// </summary>
public class NotarizeJob : BaseJob, INotarizeJob
{
	private readonly ILogger<NotarizeJob> logger;
	private readonly DocumentRepository documentRepository;
	private readonly BlobStorage blobStorage;
	private readonly IHttpClientFactory clientFactory;
	private readonly DocumentService documentService;
	private readonly ModelConverter mc;
	private readonly DocumentFileRepository documentFileRepository;
	private readonly AttachmentRepository attachmentRepository;
	private readonly JsonService jsonService;
	/// <summary>
	/// Holds the options value unwrapped once at construction; its Notaries list and
	/// IsTypeSupported decide whether a document is sent and to which endpoint.
	/// </summary>
	private readonly NotarizeConfig notarizeConfig;
    
    public NotarizeJob(ILoggerFactory loggerFactory, ILogger<NotarizeJob> logger, IExecutionLocator executionLocator, IOptions<NotarizeConfig> notarizeConfig, DocumentRepository documentRepository, BlobStorage blobStorage, IHttpClientFactory clientFactory, DocumentService documentService, ModelConverter mc, DocumentFileRepository documentFileRepository, AttachmentRepository attachmentRepository, JsonService jsonService) : base(loggerFactory, executionLocator)
    {
		this.logger = logger;
        this.documentRepository = documentRepository;
        this.blobStorage = blobStorage;
        this.clientFactory = clientFactory;
        this.documentService = documentService;
        this.mc = mc;
        this.documentFileRepository = documentFileRepository;
        this.attachmentRepository = attachmentRepository;
        this.jsonService = jsonService;
        this.notarizeConfig = notarizeConfig.Value;
    }
    
    
    /// <summary>
    /// Scheduler entry point: the document id, formatted as a string, goes to the base RunAsync
    /// together with the private runAsync delegate, which receives the cancellation token that
    /// runner supplies.
    /// </summary>
    public async Task RunAsync(Guid docId, IJobCancellationToken jct)
    {
        await RunAsync($"{docId}", jct, (ct) => runAsync(docId, ct), true);
    }

    private async Task runAsync(Guid docId, CancellationToken ct)
    {
        // Attachments are loaded right after the document because buildImportRequestAsync iterates
        // doc.Attachments to upload each one.
        var document = await documentRepository.SelectByIdAsync(docId, false, false);
        var doc = document!;

        await attachmentRepository.LoadAttachmentsAsync(doc, false);

        // An unsupported notary type ends the run with a warning and a normal return, not an
        // exception, so notarization is not completed for that document.
        if (!notarizeConfig.IsTypeSupported(doc.NotaryType))
        {
            logger.LogWarning("Ignoring notarization for document {DocumentId} and NotaryType {NotaryType}",
	            docId, doc.NotaryType);
            return;
        }

        // Takes the first notary entry whose Type equals the document's; the HTTP client points at
        // that entry's endpoint and sends its application key as an X-Api-Key token.
        var notaryConfig = notarizeConfig.Notaries.First(n => n.Type == doc.NotaryType);
        var client = clientFactory.CreateClient();
        client.BaseAddress = notaryConfig.GetEndpointUrl(true);
        
        var signerClient = new SignerClient(client, notaryConfig.ApplicationKey, AuthTokenTypes.XApiKey);

        // A successful ValidateDocumentAsync on the document key counts as proof the remote side
        // already holds the document; any exception, not only not-found, is read as not imported
        // and logged only at debug level.
        var isDocumentImported = false;
        try
        {
	        await signerClient.ValidateDocumentAsync(doc.Key);
		    isDocumentImported = true;
        }
        catch (Exception e)
        {
	        logger.LogDebug(e, "Document {DocumentId} not imported yet", docId);
        }

        if (!isDocumentImported)
        {
            try
            {
                // Set on the in-memory entity that buildImportRequestAsync and
                // CompleteNotarizationAsync both receive.
                doc.Status = DocumentStatus.Processing;

				var importDocumentRequest = await buildImportRequestAsync(doc, signerClient);

		        var request = new ImportDocumentBatchRequest
		        {
			        DocumentsImportList = new List<ImportDocumentRequest> { importDocumentRequest },
		        };

		        // The batch holds exactly one request, so any entry in DocumentsNotImported refers
		        // to this document; it is turned into an exception listing "SourceDocumentId:
		        // Error" pairs.
		        var response = await signerClient.ImportDocumentsAsync(request);

		        if (response.DocumentsNotImported.Any())
		        {
			        throw new Exception("There were documents not imported: "
					        + response.DocumentsNotImported.Select(d => d.SourceDocumentId + ": " + d.Error).ToCommaSeparatedString());
		        }
            }
            catch (Exception e)
            {
                // Rethrowing skips CompleteNotarizationAsync below and lets the error reach the
                // job runner.
                logger.LogError(e, "Error importing document {DocumentId}", docId);

                throw;
            }
        }

        await documentService.CompleteNotarizationAsync(doc);
    }

    /// <summary>
    /// Every file is uploaded through signerClient before the request is assembled, so the request
    /// carries only the ids and names returned by UploadFileAsync; any failure is logged here and
    /// rethrown to runAsync, whose catch logs it again.
    /// </summary>
    private async Task<ImportDocumentRequest> buildImportRequestAsync(Document doc, SignerClient signerClient)
    {
	    try
	    {
			var notifiedEmailsData = await jsonService.GetDocumentNotifiedEmailsWithLanguageAsync(doc.NotifiedEmailsJsonStorageId);
		    var importData = await documentService.GetImportDataModelInternalAsync(doc);

		    // Indexes the import data by flow action Id; ToDictionary throws on duplicate ids, and
		    // the lookup below throws KeyNotFoundException if a flow action of doc has no import
		    // entry.
		    var flowActionDico = importData.FlowActions.ToDictionary(fa => fa.Id, fa => fa);

		    logger.LogInformation($"Building request for document {doc.Id}");

			var flowActions = new List<Api.FlowActions.FlowActionImportModel>();

		    // Flow actions are added in ascending Step order, and the request keeps that order.
		    foreach (var fa in doc.FlowActions.OrderBy(fa => fa.Step))
		    {
			    var dtoFa = mc.ToModel(fa, null);

			    // An empty participant is used when the converted model has no user, so User is
			    // never null in the import model.
			    var user = new Api.Users.ParticipantUserModel();

				if (dtoFa.User != null)
		        {
			        user.Name = dtoFa.User.Name?.Trim();
			        user.Identifier = dtoFa.User.Identifier?.Trim();
			        user.IdentifierType = dtoFa.User.IdentifierType;
			        user.Email = dtoFa.User.Email?.Trim();
			        user.Phone = dtoFa.User.Phone?.Trim();
		        }

		        var faImportData = flowActionDico[fa.Id];
			    
		        // Rule and authentication settings come from the converted model, while Id and the
		        // signature evidence (bytes, timestamp flag, field name, hash, certificate
		        // thumbprint) come from the import data.
		        var faCreateModel =
					    new Api.FlowActions.FlowActionImportModel()
					    {
						    Type = dtoFa.Type,
						    Step = fa.Step,
						    User = user,
						    Title = fa.Title,
						    UpdateDate = fa.UpdateDate,
                            CreationDate = fa.CreationDate,

						    // non-import props
						    AllowElectronicSignature = dtoFa.AllowElectronicSignature,
						    NumberRequiredActions = dtoFa.NumberRequiredActions,
						    RequireAuthenticatorAppToSignElectronically = dtoFa.RequireAuthenticatorAppToSignElectronically,
						    RequireCompanyCertificate = dtoFa.RequireCompanyCertificate,
						    RequireDatavalidAuthenticationToSignElectronically = dtoFa.RequireDatavalidAuthenticationToSignElectronically,
						    RequiredCertificateTypeToSign = dtoFa.RequiredCertificateTypeToSign,
						    RequiredCompanyIdentifier = dtoFa.RequiredCompanyIdentifier,
						    RequirePixAuthenticationToSignElectronically = dtoFa.RequirePixAuthenticationToSignElectronically,
						    RequireLivenessAuthenticationToSignElectronically = dtoFa.RequireLivenessAuthenticationToSignElectronically,
						    RequireSelfieAuthenticationToSignElectronically = dtoFa.RequireSelfieAuthenticationToSignElectronically,
							RequireIdScanAuthenticationToSignElectronically = dtoFa.RequireIdScanAuthenticationToSignElectronically,
						    RequireSmsAuthenticationToSignElectronically = dtoFa.RequireSmsAuthenticationToSignElectronically,
						    RequireWhatsappAuthenticationToSignElectronically = dtoFa.RequireWhatsappAuthenticationToSignElectronically,
						    RuleName = dtoFa.RuleName,
						    AllowRuleFlowToContinueIfRefused = dtoFa.AllowRuleFlowToContinueIfRefused,
						    RequiredCertificateHolderTypeToSign = dtoFa.RequiredCertificateHolderTypeToSign,
						    SignatureInitialsMode = dtoFa.SignatureInitialsMode,
							
							// import props
                            Id = fa.Id,
						    EvidencesBytes = faImportData.EvidencesBytes,
						    IsElectronicTimestamp = faImportData.IsElectronicTimestamp,
						    SignatureFieldName = faImportData.SignatureFieldName,
						    SignatureHash = faImportData.SignatureHash,
						    SigningCertificateThumbprint = faImportData.SigningCertificateThumbprint,
					    };

		        // Each rule user adds one entry to each of two lists, in the same order: RuleUsers
		        // gets trimmed contact fields, and SignRuleUsersInfo gets the untrimmed values
		        // plus signature or refusal dates and that user's signature evidence.
		        if (dtoFa.RuleUsers != null)
				{
					faCreateModel.RuleUsers = [];
					faCreateModel.SignRuleUsersInfo = [];

					foreach (var sru in dtoFa.RuleUsers)
				    {
					    // First throws if the import data has no rule user with the same Id, which
					    // aborts the whole request.
					    var faRuleUserImportData = faImportData.SignRuleUsers.First(u => u.Id == sru.Id);

						faCreateModel.RuleUsers.Add(new Api.Users.ParticipantUserModel
					    {
						    Name = sru.Name?.Trim(),
						    Email = sru.Email?.Trim(),
						    Identifier = sru.Identifier?.Trim(),
						    IdentifierType = sru.IdentifierType,
						    Phone = sru.Phone?.Trim()
					    }); 

						faCreateModel.SignRuleUsersInfo.Add(new()
						{
							Name = sru.Name,
							Email = sru.Email,
							Identifier = sru.Identifier,
							IdentifierType = sru.IdentifierType,
							Phone = sru.Phone,
							SignatureDate = sru.CompleteActionDate,
							EvidencesBytes = faRuleUserImportData.EvidencesBytes,
							IsElectronicTimestamp = faRuleUserImportData.IsElectronicTimestamp,
							SignatureFieldName = faRuleUserImportData.SignatureFieldName,
							SignatureHash = faRuleUserImportData.SignatureHash,
							SigningCertificateThumbprint = faRuleUserImportData.SigningCertificateThumbprint,
							RefusalDate = sru.RefusalDate,
							RefusalReason = sru.RefusalReason,
						});
				    }    
				}

		        flowActions.Add(faCreateModel);
			}

			// Observers carry only name, email, identifier and phone, each trimmed.
			var observers = doc.Observers.ConvertAll(o =>
				    new Api.Observers.ObserverCreateModel()
				    {
					    User = new Api.Users.ParticipantUserModel
					    {
						    Name = o.User.Name?.Trim(),
						    Email = o.User.EmailAddress?.Trim(),
						    Identifier = o.User.Identifier?.Trim(),
						    Phone = o.User.Phone?.Trim()
					    }
				    }
				);

		    List<EnvelopeFileImportModel>? envelopeFiles = null;
		    // Envelope parts are added only for envelope documents whose Files is not null;
		    // envelopeFiles stays null, not an empty list, when this check fails or no
		    // EnvelopePart rows exist.
		    if (doc.IsEnvelope && doc.Files != null)
		    {
			    var baseFiles = await documentFileRepository.SelectByDocumentIdAndTypeAsync(doc.Id, DocumentFileTypes.EnvelopePart);
			    // Parts are uploaded in creation-date order; each entry pairs the remote Id, Name
			    // and ContentType from the upload response with the local page range and signed
			    // flag.
			    var baseEnvelopeFiles = baseFiles.Where(f => f.Type == DocumentFileTypes.EnvelopePart).OrderBy(f => f.CreationDate).ToList();

			    if (baseEnvelopeFiles.Count > 0)
			    {
				    envelopeFiles = new List<EnvelopeFileImportModel>();
				    foreach (var part in baseEnvelopeFiles)
				    {
						var envPartFileStream =
                            await blobStorage.OpenReadAsync(BlobStorageFolders.Documents, part.FileStorageId);

						var envPartUploadResponseModel = await signerClient.UploadFileAsync(part.Filename, envPartFileStream, part.MimeType);

					    envelopeFiles.Add(new EnvelopeFileImportModel
					    {
						    Id = envPartUploadResponseModel.Id,
						    Name = envPartUploadResponseModel.Name,
						    ContentType = envPartUploadResponseModel.ContentType,
						    DisplayName = part.Name,
						    CreationDate = part.CreationDate,
						    IsSigned = part.IsSigned,
						    NumberPages = part.NumberPages,
						    StartPage = part.StartPage,
					    });
				    }
			    }
		    }

		    // The original file's Key comes from the import data; the original and signed uploads
		    // both use the document name as DisplayName.
		    var (docFileStream, originalFileFileName, originalDocMimeType) = await documentService.GetDocumentFileAsync(doc.Id, DocumentDownloadTypes.Original, false);
		    var origUploadResp = await signerClient.UploadFileAsync(originalFileFileName, docFileStream, originalDocMimeType);
		    var originalFile = new Api.FileUploadModel(origUploadResp)
		    {
			    Key = importData.Key,
			    DisplayName = doc.Name
		    };

		    var (signedDocFileStream, signedDocFileName, signedDocMimeType) = await documentService.GetDocumentFileAsync(doc.Id, DocumentDownloadTypes.Signed, false);
		    var signedUploadResp = await signerClient.UploadFileAsync(signedDocFileName, signedDocFileStream, signedDocMimeType);
		    var signedFile = new Api.FileUploadModel(signedUploadResp)
		    {
			    DisplayName = doc.Name,
		    };

		    // Unlike envelopeFiles, attachments is always a list, empty when the document has
		    // none; attachment blobs are read from the Attachments folder, not the Documents
		    // folder.
		    var attachments = new List<Api.Attachments.AttachmentUploadModel>();
		    if (doc.Attachments != null)
		    {
			    foreach (var att in doc.Attachments)
			    {
				    var attachmentStream = await blobStorage.OpenReadAsync(BlobStorageFolders.Attachments, att.FileStorageId);

				    var attUploadResponse = await signerClient.UploadFileAsync(att.Filename, attachmentStream, att.MimeType);

				    attachments.Add(new Api.Attachments.AttachmentUploadModel()
				    {
						Id = attUploadResponse.Id,
						IsPrivate = att.IsPrivate,
						ContentType = attUploadResponse.ContentType,
						DisplayName = att.Name,
						Name = attUploadResponse.Name
				    });
			    }
		    }

		    Api.Users.ParticipantUserModel? creator = null;
			if (importData.Creator != null)
		    {
			    creator = new Api.Users.ParticipantUserModel
			    {
				    Name = importData.Creator.Name?.Trim(),
				    Email = importData.Creator.Email?.Trim(),
				    Identifier = importData.Creator.Identifier?.Trim(),
				    IdentifierType = importData.Creator.IdentifierType,
				    Phone = importData.Creator.Phone?.Trim()
			    };
		    }

		    // SourceDocumentId is the local id, the same value DocumentsNotImported reports back
		    // in runAsync; NotifiedEmails is the plain address list taken from NotifiedEmailsData
		    // and is null when that data is null.
		    var request = new ImportDocumentRequest()
		    {
				NotifiedEmails = notifiedEmailsData?.ConvertAll(e => e.Email),
				NotifiedEmailsData = notifiedEmailsData,
				FlowActions = flowActions,
				Observers = observers,
				Type = doc.Type,
				Files = [originalFile],
				Attachments = attachments,
				SignedDocument = signedFile,
				CreationDate = doc.CreationDate,
				UpdateDate = doc.UpdateDate,
				CreatedBy = creator,
				ForceCadesSignature = doc.ForceCadesSignature,
				SourceDocumentId = doc.Id.ToString(),
				MaintainDocumentId = true,
				Description = doc.Description,
				EnvelopeFiles = envelopeFiles,
		    };

		    return request;
	    }
	    catch (Exception e)
	    {
		    logger.LogError(e, "Could not build import request for document {DocumentId}", doc.Id);
		    throw;
	    }
    }
}
