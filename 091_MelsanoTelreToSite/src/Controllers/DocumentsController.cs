/*
 * Serves document endpoints: paged listing, fetching a document or its signers by id, lookup by
 * key, downloading the original, marked or signed file from blob storage, and anonymous
 * validation. The id and key reads check ReadOwnDocument against the loaded document only when
 * IsCloud is set, while the listing relies on the RequirePermission attribute. File downloads are
 * authorized by access ticket and stream the stored blob with the file name and content type
 * recorded on the document.
 */
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.ClientAppApi.Documents;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Controllers;

[ApiController]
[Route("api/documents")]
public class DocumentsController : BusinessController
{
	private readonly EntitiesRepository entitiesRepository;

	private readonly BlobStorage blobStorage;

	private readonly ModelConverter mc;

	private readonly ScopedModelConverter scopedModelConverter;

	private readonly ModelRepository modelRepository;

	private readonly IOptions<AppGeneralConfig> appConfig;

	private readonly IAuthorizationService authService;

	public DocumentsController(BusinessService businessService, EntitiesRepository entitiesRepository, BlobStorage blobStorage, ModelConverter mc, ScopedModelConverter scopedModelConverter, ModelRepository modelRepository, IOptions<AppGeneralConfig> appConfig, IAuthorizationService authService)
		: base(businessService)
	{
		this.entitiesRepository = entitiesRepository;
		this.blobStorage = blobStorage;
		this.mc = mc;
		this.scopedModelConverter = scopedModelConverter;
		this.modelRepository = modelRepository;
		this.appConfig = appConfig;
		this.authService = authService;
	}

	[DocumentedApi]
	[HttpGet]
	[RequirePermission(Permissions.ReadOwnDocument)]
	public async Task<PaginatedSearchResponse<DocumentSummary>> List([FromQuery] DocumentSearchParams searchParams)
	{
		return await base.BusinessService.ListPaginatedDocumentsAsync(searchParams);
	}

	[DocumentedApi]
	[HttpGet("{id}")]
	public async Task<DocumentModel> Get(Guid id)
	{
		// The document is loaded before the permission check because the check is made against the
		// entity itself.
		Document document = await base.BusinessService.GetDocumentAsync(id);
		if (appConfig.Value.IsCloud)
		{
			await authService.RequirePermissionAsync(base.User, document, Permissions.ReadOwnDocument);
		}
		return await scopedModelConverter.ToModelAsync(document);
	}

	[DocumentedApi]
	[HttpGet("{id}/signers")]
	public async Task<List<SignerModel>> GetSigners(Guid id)
	{
		Document document = await base.BusinessService.GetDocumentAsync(id);
		if (appConfig.Value.IsCloud)
		{
			await authService.RequirePermissionAsync(base.User, document, Permissions.ReadOwnDocument);
		}
		return await modelRepository.GetDocumentSignersAsync(document);
	}

	[DocumentedApi]
	[HttpGet("keys/{key}")]
	public async Task<DocumentQueryResponse> FindByKey(string key)
	{
		Document doc = await entitiesRepository.FindDocumentByKeyAsync(Util.ParseDocumentKey(key));
		// An unknown key returns Found = false in a normal response instead of an error status.
		if (doc == null)
		{
			return new DocumentQueryResponse
			{
				Found = false
			};
		}
		if (appConfig.Value.IsCloud)
		{
			await authService.RequirePermissionAsync(base.User, doc, Permissions.ReadOwnDocument);
		}
		DocumentModel document = await scopedModelConverter.ToModelAsync(doc);
		return new DocumentQueryResponse
		{
			Found = true,
			Document = document
		};
	}

	[AuthorizeByAccessTicket]
	[HttpGet("{id}/original-file")]
	public async Task<IActionResult> GetOriginalFile(Guid id)
	{
		Document doc = await base.BusinessService.GetDocumentAsync(id);
		// Original files are stored under the document id itself.
		Stream stream = await blobStorage.OpenReadAsync(BlobStorageFolders.OriginalFiles, id);
		return File(stream, doc.ContentType, doc.FileName);
	}

	[AuthorizeByAccessTicket]
	[HttpGet("{id}/marked-file")]
	public async Task<IActionResult> GetMarkedFile(Guid id)
	{
		Document doc = await base.BusinessService.GetDocumentAsync(id);
		// This runs before the storage read, so its outcome decides whether a marked-file blob is
		// ever opened.
		doc.EnsureHasMarkedFile();
		Stream stream = await blobStorage.OpenReadAsync(BlobStorageFolders.MarkedFiles, id);
		return File(stream, doc.ContentType, doc.FileName);
	}

	[AuthorizeByAccessTicket]
	[HttpGet("{id}/signed-file")]
	public async Task<IActionResult> GetSignedFile(Guid id)
	{
		Document doc = await base.BusinessService.GetDocumentAsync(id);
		doc.EnsureSigned();
		// Signed files are keyed by the last signature id rather than the document id;
		// EnsureSigned is called before the .Value access.
		Stream stream = await blobStorage.OpenReadAsync(BlobStorageFolders.SignedFiles, doc.LastSignatureId.Value);
		// The signed file is sent with its own file name and content type, which are stored
		// separately from the original's.
		return File(stream, doc.SignedFileContentType, doc.SignedFileName);
	}

	[AllowAnonymous]
	[HttpPost("validation")]
	public async Task<ValidateDocumentResponse> Validate([FromBody] ValidateDocumentRequest request)
	{
		// Document and signers from the validation result go through MakePublic before they are
		// returned to the anonymous caller.
		ValidateDocumentResponse validateDocumentResponse = await base.BusinessService.ValidateDocumentAsync(request);
		mc.MakePublic(validateDocumentResponse.Document);
		mc.MakePublic(validateDocumentResponse.Signers);
		return validateDocumentResponse;
	}
}
