/*
 * Wraps every remote operation as a relative-path HTTP request that goes through one shared
 * TelreToHttpClient, and reads each reply with CustomReadAsAsync into a typed model. Each instance
 * carries a case-insensitive tag collection, seeded from the options' standard request tags, and
 * converts it to a dictionary on every request. WithTags returns a new instance over the same
 * client with the extra tags merged in, so the original keeps its own tags. File inputs become
 * FileReferenceModel values through UploadOrReferenceAsync, and bio enrollments and
 * identifications can be started and then polled through pollDeferredCompletionAsync until they
 * finish or time out. Several results are wrapped in domain objects that receive this instance, so
 * their later calls go out with the same tags.
 */
using HeyRed.Mime;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Applications;
using Melsano.TelreTo.Api.Authentication;
using Melsano.TelreTo.Api.Bio.Authentications;
using Melsano.TelreTo.Api.Bio.Enrollments;
using Melsano.TelreTo.Api.Bio.Faces;
using Melsano.TelreTo.Api.Bio.Identifications;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Api.Bio.VideoIdentifications;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.FileValidation;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.Spa.Api;
using Melsano.Spa.Api.ApplicationKeys;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using FileInfo = System.IO.FileInfo;
using PrepareSignatureRequest = Melsano.TelreTo.Api.Signature.PrepareSignatureRequest;
using PrepareSignatureResponse = Melsano.TelreTo.Api.Signature.PrepareSignatureResponse;

namespace Melsano.TelreTo.Client {

	/// <summary>
	/// Serves two public service interfaces from one implementation. Each interface has its own
	/// explicit WithTags, and both return the same merged copy, so tags added through either
	/// interface apply to every method of the returned instance.
	/// </summary>
	internal class TelreToService : ITelreToService, ITagHandler<ITelreToService>, IRestBioService, ITagHandler<IRestBioService> {

		/// <summary>
		/// Transport shared by this instance and every copy made through withTags. It supplies
		/// Options, sends the requests and opens streams for OpenReadAsync, so copies differ only
		/// in their tags.
		/// </summary>
		private readonly TelreToHttpClient underlyingService;

		/// <summary>
		/// Tags sent with every request from this instance. The field is readonly, and withTags
		/// builds a fresh collection instead of adding to this one, so a tagged copy never changes
		/// the tags of the instance it came from.
		/// </summary>
		private readonly NameValueCollection tags;

		/// <summary>
		/// Read through to the underlying client on each access, so this instance and all its
		/// tagged copies see the same options object.
		/// </summary>
		public TelreToOptions Options => underlyingService.Options;

		/// <summary>
		/// Public entry point that starts with no tags beyond the configured standard ones. When
		/// the options carry standard tags, the empty case-insensitive collection built just before
		/// is discarded and replaced by their converted form.
		/// </summary>
		public TelreToService(TelreToHttpClient underlyingService) {
			this.underlyingService = underlyingService;
			this.tags = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
			// Options reads through underlyingService, so the field must already be assigned here.
			// Moving the assignment below this line would throw a NullReferenceException.
			var standardTags = Options.StandardRequestTags;
			if (standardTags != null) this.tags = standardTags.ToNameValueCollection();
		}

		/// <summary>
		/// Used only by withTags. It stores the collection it is given without copying it, which is
		/// why withTags always passes a newly built collection.
		/// </summary>
		private TelreToService(TelreToHttpClient underlyingService, NameValueCollection tags) {
			this.underlyingService = underlyingService;
			this.tags = tags;
		}

		/// <summary>
		/// Merges the current tags with newTags into a new instance. A null or empty argument
		/// returns this same instance rather than a copy. Add appends values, so a key present on
		/// both sides keeps every value instead of being overwritten. For example, current {env: a}
		/// plus new {env: b, team: x} gives env = a,b and team = x.
		/// </summary>
		private TelreToService withTags(NameValueCollection newTags) {
			if (newTags == null || newTags.Count == 0) return this;
			var updatedTags = new NameValueCollection(this.tags);
			// Walks every value of every key, so a key that holds several values in newTags
			// carries all of them over, not only the first.
			foreach (var key in newTags.AllKeys) {
				foreach (var value in newTags.GetValues(key)) {
					updatedTags.Add(key, value);
				}
			}
			// The new instance shares underlyingService, so options and transport stay common and
			// only the tag set differs.
			return new TelreToService(underlyingService, updatedTags);
		}

		/// <summary>
		/// Explicit implementation so that callers holding either interface get back that interface
		/// type while sharing one merge routine.
		/// </summary>
		ITelreToService ITagHandler<ITelreToService>.WithTags(NameValueCollection tags) => withTags(tags);

		IRestBioService ITagHandler<IRestBioService>.WithTags(NameValueCollection tags) => withTags(tags);

		/// <summary>
		/// Every typed method below sends through here. The tags are converted to a dictionary on
		/// each call, so the request carries the tags of the instance it was sent from.
		/// </summary>
		protected Task<HttpResponseMessage> SendAsync(string requestUri, HttpRequestMessage request, CancellationToken cancellationToken = default) {
			return underlyingService.SendAsync(requestUri, request, tags?.ToDictionary(), cancellationToken);
		}

		/// <summary>
		/// Builds a bare GET with no subscription or body. OpenResultReportAsync uses it to get the
		/// raw response instead of a deserialized model.
		/// </summary>
		protected Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken = default) {
			return underlyingService.SendAsync(requestUri, new HttpRequestMessage { Method = HttpMethod.Get }, tags?.ToDictionary(), cancellationToken);
		}

		/// <summary>
		/// Builds and posts a signature session. The caller's request object is changed in place:
		/// metadata is merged into request.DocumentMetadata, which is created if absent, and
		/// converted documents are appended to request.Documents. Passing the same request object
		/// twice therefore appends the documents a second time.
		/// </summary>
		public async Task<CreateSignatureSessionResponse> CreateSignatureSessionAsync(CreateSignatureSessionRequest request, Guid? subscriptionId = null, NameValueCollection documentMetadata = null, List<SignatureSessionDocumentToSign> documents = null, System.Threading.CancellationToken cancellationToken = default) {
			// FillFrom copies the NameValueCollection into the dictionary. The ?? assignment
			// creates the dictionary only when the request has none, so metadata already on the
			// request is merged into rather than replaced.
			if (documentMetadata != null) (request.DocumentMetadata ?? (request.DocumentMetadata = new Dictionary<string, List<string>>())).FillFrom(documentMetadata);
			if (documents != null && documents.Any()) {
				if (request.Documents == null) request.Documents = new List<SignatureSessionDocumentData>();
				// Documents are converted one at a time in list order, and each file is resolved
				// before the next document starts, so request.Documents keeps the caller's order
				// after any documents already present.
				foreach (var x in documents) {
					var documentData = new SignatureSessionDocumentData {
						Id = x.Id,
						DocumentKey = x.DocumentKey,
						Metadata = x.Metadata?.ToDictionary(),
						SignatureType = x.SignatureType,
						CmsSignatureOptions = x.CmsSignatureOptions,
						PdfSignatureOptions = x.PdfSignatureOptions
					};
					// Documents without a File keep only their key and options. Those with one get
					// a blob token, URL or inline content, chosen by UploadOrReferenceAsync.
					if (x.File != null) documentData.File = await UploadOrReferenceAsync(x.File);
					request.Documents.Add(documentData);
				}
			}
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			// Nothing is sent until every document file has been resolved, so a failure while
			// reading a file aborts the call before any session is created.
			var response = await SendAsync("api/signature-sessions", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<CreateSignatureSessionResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// The query string is built by reflection from the request's public properties; properties
		/// whose value is null are omitted. The server receives them as query parameters on a GET,
		/// not as a body.
		/// </summary>
		public async Task<Melsano.Spa.Api.PaginatedSearchResponse<BioSubjectSummary>> ListSubjectsPaginatedAsync(ListBioSubjectsPaginatedRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get)
				.WithSubscription(subscriptionId);
			var response = await SendAsync("api/bio/subjects/list" + ToQueryString(request), httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.Spa.Api.PaginatedSearchResponse<BioSubjectSummary>>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// The session model is wrapped with this instance, so calls made through the returned
		/// session carry this instance's tags.
		/// </summary>
		public async Task<SignatureSession> GetSignatureSessionAsync(Guid id, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/signature-sessions"}/{id}", httpRequest, cancellationToken).ConfigureAwait(false);
			var streamResult = await response.Content.CustomReadAsAsync<SignatureSessionModel>(cancellationToken).ConfigureAwait(false);
			return new SignatureSession(this, streamResult);
		}

		/// <summary>
		/// Takes two steps: one GET for the model, then a wrap that makes no network call.
		/// </summary>
		public async Task<Document> GetDocumentAsync(Guid id, CancellationToken cancellationToken = default) {
			var model = await GetDocumentModelAsync(id, cancellationToken);
			return await GetDocumentAsync(model, cancellationToken);
		}

		/// <summary>
		/// Completes synchronously. It only wraps an already-fetched model, so it never touches the
		/// network.
		/// </summary>
		public Task<Document> GetDocumentAsync(DocumentModel model, CancellationToken cancellationToken = default) {
			return Task.FromResult(new Document(this, model));
		}

		public async Task<List<Signer>> GetDocumentSignersAsync(Guid id, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/documents"}/{id}/signers", httpRequest, cancellationToken).ConfigureAwait(false);
			var signerModels = await response.Content.CustomReadAsAsync<List<SignerModel>>(cancellationToken).ConfigureAwait(false);
			// ConvertAll keeps the server's order and gives each Signer this instance for
			// follow-up calls.
			return signerModels.ConvertAll(m => new Signer(this, m));
		}

		/// <summary>
		/// Looks a document up by key. A null or empty key throws before any request. The key is
		/// trimmed and URL-encoded, so " AB/12 " becomes the path segment AB%2F12. A
		/// whitespace-only key passes the check and trims to empty. When the server reports Found
		/// as false, the method returns null rather than throwing.
		/// </summary>
		public async Task<Document> FindDocumentByKeyAsync(string key, CancellationToken cancellationToken = default) {
			if (string.IsNullOrEmpty(key)) throw new ArgumentException("The key cannot be empty", nameof(key));
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"api/documents/keys/" + WebUtility.UrlEncode(key.Trim()), httpRequest, cancellationToken).ConfigureAwait(false);
			var queryResponse = await response.Content.CustomReadAsAsync<DocumentQueryResponse>(cancellationToken).ConfigureAwait(false);
			// The found model is wrapped locally through GetDocumentAsync(DocumentModel), so no
			// second request is made.
			if (queryResponse.Found) return await GetDocumentAsync(queryResponse.Document);
			else return null;
		}

		/// <summary>
		/// Validates and encodes the key the same way as FindDocumentByKeyAsync. Unlike that
		/// method, it always returns a result object, even when nothing is found, leaving the
		/// found/not-found check to DocumentKeyQueryResult.
		/// </summary>
		public async Task<DocumentKeyQueryResult> FindDocumentKeyAsync(string key, CancellationToken cancellationToken = default) {
			if (string.IsNullOrEmpty(key)) throw new ArgumentException("The key cannot be empty", nameof(key));
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"api/document-keys/" + WebUtility.UrlEncode(key.Trim()), httpRequest, cancellationToken).ConfigureAwait(false);
			var queryResponse = await response.Content.CustomReadAsAsync<DocumentKeyQueryResponse>(cancellationToken).ConfigureAwait(false);
			return new DocumentKeyQueryResult(this, queryResponse);
		}

		/// <summary>
		/// Delegates straight to the underlying client. The caller owns and must dispose the
		/// returned stream.
		/// </summary>
		public async Task<Stream> OpenReadAsync(string location, CancellationToken cancellationToken = default) {
			return await underlyingService.OpenReadAsync(location, cancellationToken);
		}

		/// <summary>
		/// Reads the whole stream into memory and then disposes it. It suits small content, since
		/// the full size is held as one array.
		/// </summary>
		public async Task<byte[]> GetContentAsync(string location, CancellationToken cancellationToken = default) {
			using (var stream = await OpenReadAsync(location, cancellationToken)) {
				return await stream.ReadToEndAsync(cancellationToken);
			}
		}

		/// <summary>
		/// A GET on api/file-validation returns the limits. ValidateFileAsync POSTs to the same
		/// path to check one file against them.
		/// </summary>
		public async Task<FileValidationOptions> GetFileValidationOptions(Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/file-validation"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<FileValidationOptions>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Sends only the file's description, meaning its name, length and content type. No file
		/// content is uploaded for validation.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Documents.ValidateFileResponse> ValidateFileAsync(FileDescription fileInfo, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(fileInfo)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/file-validation"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Documents.ValidateFileResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Reads metadata from the local FileInfo without opening the file. Length throws if the
		/// file does not exist, and the content type is guessed from the name's extension, so
		/// "report.pdf" maps to the PDF type regardless of the bytes inside.
		/// </summary>
		public Task<Melsano.TelreTo.Api.Documents.ValidateFileResponse> ValidateFileAsync(FileInfo fileInfo, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			return ValidateFileAsync(new FileDescription { Name = fileInfo.Name, Length = fileInfo.Length, ContentType = MimeTypesMap.GetMimeType(fileInfo.Name) }, subscriptionId, cancellationToken);
		}

		/// <summary>
		/// Convenience overload that wraps the raw certificate bytes in a request and defers to the
		/// request-based overload.
		/// </summary>
		public Task<UploadCertificateResponse> UploadCertificateAsync(byte[] certContent, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			return UploadCertificateAsync(new UploadCertificateRequest { Certificate = certContent }, subscriptionId, cancellationToken);
		}

		public async Task<Melsano.TelreTo.Api.SignatureSessions.UploadCertificateResponse> UploadCertificateAsync(UploadCertificateRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/certificates"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.SignatureSessions.UploadCertificateResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Reserves a single document key. A null metadata collection is sent as null rather than
		/// as an empty dictionary.
		/// </summary>
		public async Task<DocumentKeyModel> AllocateDocumentKeyAsync(NameValueCollection provisionalMetadata = null, Guid? subscriptionId = null, System.Threading.CancellationToken cancellationToken = default) {
			var request = new AllocateDocumentKeyRequest { ProvisionalMetadata = provisionalMetadata?.ToDictionary() };
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/document-keys"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<DocumentKeyModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Batch form of key allocation. Count is passed to the server unchecked, so zero or
		/// negative values are left to the server to accept or reject.
		/// </summary>
		public async Task<List<DocumentKeyModel>> AllocateDocumentKeysAsync(int count, NameValueCollection provisionalMetadata = null, Guid? subscriptionId = null, System.Threading.CancellationToken cancellationToken = default) {
			var request = new AllocateDocumentKeyBatchRequest { Count = count, ProvisionalMetadata = provisionalMetadata?.ToDictionary() };
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/document-keys/batch"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<List<DocumentKeyModel>>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Creates an application with the given roles and an empty root-role list. When default
		/// metadata is supplied, a second request stores it. The two calls are separate, so if the
		/// second fails the application already exists on the server.
		/// </summary>
		public async Task<ApplicationModel> CreateApplicationAsync(string name, IEnumerable<Melsano.TelreTo.Api.Roles> roles, NameValueCollection defaultDocumentMetadata = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var request = new ApplicationData<Melsano.TelreTo.Api.Authorization.AuthorizationData, Melsano.TelreTo.Api.Authorization.RootAuthorizationData, Melsano.TelreTo.Api.Roles, Melsano.TelreTo.Api.RootRoles> {
				Name = name,
				AuthorizationData = new Melsano.TelreTo.Api.Authorization.AuthorizationData {
					Roles = roles
				},
				RootAuthorizationData = new Melsano.TelreTo.Api.Authorization.RootAuthorizationData {
					Roles = new List<Melsano.TelreTo.Api.RootRoles>()
				}
			};
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/applications"}", httpRequest, cancellationToken).ConfigureAwait(false);
			var appModel = await response.Content.CustomReadAsAsync<ApplicationModel>(cancellationToken).ConfigureAwait(false);

			// The metadata update's return value is discarded, and it is sent without the
			// subscription id; the model returned is the one from the create call.
			if (defaultDocumentMetadata != null) await UpdateApplicationDefaultDocumentMetadataAsync(appModel.Id, defaultDocumentMetadata, cancellationToken);

			return appModel;
		}

		/// <summary>
		/// Creates an API key. With a null or empty description, a default text holding the current
		/// local time in the "u" sortable pattern is used. A null expiresOn is sent as null, and
		/// the request carries no subscription id.
		/// </summary>
		public async Task<CreateApplicationApiKeyResponse> CreateApplicationKeyAsync(Guid applicationId, DateTimeOffset? expiresOn = null, string description = null, System.Threading.CancellationToken cancellationToken = default) {
			var createRequest = new CreateApplicationApiKeyRequest {
				Description = !string.IsNullOrEmpty(description) ? description : $"Generated on {DateTimeOffset.Now:u}",
				ExpiresOn = expiresOn
			};
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(createRequest);
			var contentResult = await SendAsync($"{"api/applications"}/{applicationId}{"/api-keys"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await contentResult.Content.CustomReadAsAsync<CreateApplicationApiKeyResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Chains application creation and key creation: two requests, or three when default
		/// metadata is given. The key gets no expiry and the default description. Only the key
		/// string from the response is returned with the application.
		/// </summary>
		public async Task<(ApplicationModel Application, string AccessTokenKey)> CreateApplicationAndKeyAsync(string name, IEnumerable<Melsano.TelreTo.Api.Roles> roles, NameValueCollection defaultDocumentMetadata = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var app = await CreateApplicationAsync(name, roles, defaultDocumentMetadata, subscriptionId, cancellationToken);
			var createKeyResult = await CreateApplicationKeyAsync(app.Id, null, null, cancellationToken);
			return (app, createKeyResult.Key);
		}

		/// <summary>
		/// The server's key-to-list dictionary is turned back into a NameValueCollection, so a key
		/// with several values keeps them all.
		/// </summary>
		public async Task<NameValueCollection> GetApplicationDefaultDocumentMetadataAsync(Guid applicationId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/applications"}/{applicationId}{"/default-document-metadata"}", httpRequest, cancellationToken).ConfigureAwait(false);
			var metadata = await response.Content.CustomReadAsAsync<Dictionary<string, List<string>>>(cancellationToken).ConfigureAwait(false);
			return metadata.ToNameValueCollection();
		}

		/// <summary>
		/// Replaces the application's default metadata with the given collection. A null collection
		/// throws before any request. The returned collection is the server's copy after the
		/// update.
		/// </summary>
		public async Task<NameValueCollection> UpdateApplicationDefaultDocumentMetadataAsync(Guid applicationId, NameValueCollection defaultDocumentMetadata, CancellationToken cancellationToken = default) {
			if (defaultDocumentMetadata == null) throw new ArgumentNullException(nameof(defaultDocumentMetadata));
			var model = defaultDocumentMetadata.ToDictionary();
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Put)
				.WithJsonContent(model);
			var response = await SendAsync($"{"api/applications"}/{applicationId}{"/default-document-metadata"}", httpRequest, cancellationToken).ConfigureAwait(false);
			var resultModel = await response.Content.CustomReadAsAsync<Dictionary<string, List<string>>>(cancellationToken).ConfigureAwait(false);
			return resultModel.ToNameValueCollection();
		}

		/// <summary>
		/// First stage of a remote signature. The file is uploaded or referenced, and the
		/// certificate is converted with ToModel. A null options object leaves every optional field
		/// null. If the server reports failure, PrepareSignatureException carries the failure code,
		/// certificate and validation results instead of returning a result.
		/// </summary>
		public async Task<PrepareSignatureResult> PrepareSignatureAsync(FileReference file, CertificateReference certificate, PrepareSignatureOptions options = null, Guid? subscriptionId = null, System.Threading.CancellationToken cancellationToken = default) {
			var fileModel = await UploadOrReferenceAsync(file, cancellationToken);
			var request = new PrepareSignatureRequest {
				File = fileModel,
				Certificate = certificate.ToModel(),
				DocumentKey = options?.DocumentKey,
				SecurityContextId = options?.SecurityContextId,
				SignatureType = options?.SignatureType,
				CmsSignatureOptions = options?.CmsSignatureOptions,
				PdfSignatureOptions = options?.PdfSignatureOptions,
				XmlSignatureOptions = options?.XmlSignatureOptions
			};
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/signature"}", httpRequest, cancellationToken).ConfigureAwait(false);
			var contentResult = await response.Content.CustomReadAsAsync<PrepareSignatureResponse>(cancellationToken).ConfigureAwait(false);
			if (!contentResult.Success) throw new PrepareSignatureException(contentResult.Failure.Value, contentResult.Certificate, contentResult.ValidationResults);
			return new PrepareSignatureResult(contentResult);
		}

		/// <summary>
		/// Second stage of a remote signature. The state string and signature bytes are posted
		/// unchanged, with no local checks, and the resulting document model is wrapped with this
		/// instance.
		/// </summary>
		public async Task<Document> CompleteSignatureAsync(string state, byte[] signature, CancellationToken cancellationToken = default) {
			var request = new CompleteSignatureRequestV2 {
				State = state,
				Signature = signature
			};
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request);
			var response = await SendAsync($"{"api/signature"}/completion", httpRequest, cancellationToken).ConfigureAwait(false);
			var model = await response.Content.CustomReadAsAsync<DocumentModel>(cancellationToken).ConfigureAwait(false);
			return new Document(this, model);
		}

		/// <summary>
		/// Sends a signed file for archival extension. With null options, the validity days and
		/// security context are sent as null, and ReturnTimestampModels falls back to false.
		/// </summary>
		public async Task<ExtendArchivalSignatureResult> ExtendArchivalSignatureAsync(FileReference file, ExtendArchivalSignatureOptions options = null, Guid? subscriptionId = null, System.Threading.CancellationToken cancellationToken = default) {
			var fileModel = await UploadOrReferenceAsync(file, cancellationToken);
			var request = new ExtendArchivalSignatureRequest {
				File = fileModel,
				MinActiveTimestampValidityDays = options?.MinActiveTimestampValidityDays,
				SecurityContextId = options?.SecurityContextId,
				ReturnTimestampModels = options?.ReturnTimestampModels ?? false
			};
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/signature"}/archival-extension", httpRequest, cancellationToken).ConfigureAwait(false);
			var apiResponse = await response.Content.CustomReadAsAsync<ExtendArchivalSignatureResponse>(cancellationToken).ConfigureAwait(false);
			return new ExtendArchivalSignatureResult(this, apiResponse);
		}

		/// <summary>
		/// Turns a FileReference into the wire model, preferring in order a blob token, then a URL,
		/// then the file's own bytes. Only one source is set, so a file with both a blob token and
		/// a URL sends only the token. Name, MIME type and length are copied in every case. Content
		/// is read into memory only in the last branch.
		/// </summary>
		protected async Task<FileReferenceModel> UploadOrReferenceAsync(FileReference file, CancellationToken cancellationToken = default) {
			var model = new FileReferenceModel();
			if (!string.IsNullOrEmpty(file.BlobToken)) {
				model.BlobToken = file.BlobToken;
			} else if (!string.IsNullOrEmpty(file.Url)) {
				model.Url = file.Url;
			} else {
				model.Content = await file.GetContentAsync(cancellationToken);
			}

			model.Name = file.Name;
			model.MimeType = file.MimeType;
			model.Length = file.Length;
			return model;
		}

		/// <summary>
		/// Lists unused document keys, optionally filtered by one metadata pair. When a filter is
		/// given, both its name and its value must be non-empty or the call throws before any
		/// request. Each part is escaped with Uri.EscapeDataString, so name "dept" and value
		/// "R&amp;D" give ?metadataName=dept&amp;metadataValue=R%26D.
		/// </summary>
		public async Task<List<DocumentKeySummary>> ListUnusedDocumentKeysAsync(MetadataFilter? metadataFilter = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			string filterParams = "";
			if (metadataFilter.HasValue) {
				var filter = metadataFilter.Value;
				if (string.IsNullOrEmpty(filter.Name)) throw new ArgumentException("The metadata filter name cannot be empty", nameof(metadataFilter));
				if (string.IsNullOrEmpty(filter.Value)) throw new ArgumentException("The metadata filter value cannot be empty", nameof(metadataFilter));
				filterParams = $"?metadataName={Uri.EscapeDataString(filter.Name)}&metadataValue={Uri.EscapeDataString(filter.Value)}";
			}
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/document-keys/unused"}" + filterParams, httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<List<DocumentKeySummary>>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Stamps a PDF. options is dereferenced directly, so it must not be null. The request
		/// carries no subscription id, and the response is wrapped with this instance for later
		/// downloads.
		/// </summary>
		public async Task<StampPdfResult> StampPdfAsync(FileReference file, StampPdfOptions options, System.Threading.CancellationToken cancellationToken = default) {
			var model = await UploadOrReferenceAsync(file, cancellationToken);
			var request = new StampPdfRequest {
				File = model,
				TimestampTier = options.TimestampTier,
				CustomSignatureFieldName = options.CustomSignatureFieldName,
				Reason = options.Reason,
				ForceBlobResult = options.ForceBlobResult,
				VisualRepresentation = options.VisualRepresentation
			};
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request);
			var response = await SendAsync($"{"api/pdf/stamp"}", httpRequest, cancellationToken).ConfigureAwait(false);
			var apiResponse = await response.Content.CustomReadAsAsync<StampPdfResponse>(cancellationToken).ConfigureAwait(false);
			return new StampPdfResult(this, apiResponse);
		}

		/// <summary>
		/// Starts a certificate authentication by posting the optional security context and
		/// revocation flag; null flags are sent as null. The response is wrapped in a
		/// PrepareAuthenticationResult for the caller.
		/// </summary>
		public async Task<PrepareAuthenticationResult> PrepareAuthenticationAsync(Guid? securityContextId = null, bool? ignoreRevocationStatusUnknown = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var request = new PrepareAuthenticationRequest {
				SecurityContextId = securityContextId,
				IgnoreRevocationStatusUnknown = ignoreRevocationStatusUnknown
			};
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithSubscription(subscriptionId)
				.WithJsonContent(request);
			var response = await SendAsync($"{"api/v2/authentication"}", httpRequest, cancellationToken).ConfigureAwait(false);
			var responseModel = await response.Content.CustomReadAsAsync<PrepareAuthenticationResponse>(cancellationToken).ConfigureAwait(false);
			return new PrepareAuthenticationResult(responseModel);
		}

		/// <summary>
		/// Finishes a certificate authentication. State, certificate and signature must all be
		/// non-empty, and each is checked before any request. An empty byte array fails the same
		/// way as null.
		/// </summary>
		public async Task<AuthenticationResult> CompleteAuthenticationAsync(string state, byte[] certificate, byte[] signature, CancellationToken cancellationToken = default) {
			if (string.IsNullOrEmpty(state)) throw new ArgumentException("The state cannot be empty", nameof(state));
			if (certificate == null || certificate.Length == 0) throw new ArgumentException("The certificate cannot be empty", nameof(certificate));
			if (signature == null || signature.Length == 0) throw new ArgumentException("The signature cannot be empty", nameof(signature));
			var request = new CompleteAuthenticationRequest {
				State = state,
				Certificate = certificate,
				Signature = signature
			};
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request);
			var response = await SendAsync($"{"api/v2/authentication"}/completion", httpRequest, cancellationToken).ConfigureAwait(false);
			var responseModel = await response.Content.CustomReadAsAsync<CompleteAuthenticationResponse>(cancellationToken).ConfigureAwait(false);
			return new AuthenticationResult(responseModel);
		}

		/// <summary>
		/// Every bio session type below follows the same three calls: start with a POST that
		/// carries the subscription id, read the status with a GET on the session id, and complete
		/// with a POST carrying the ticket. Only the path segment after api/bio/sessions differs,
		/// here liveness.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartLivenessSessionAsync(StartLivenessSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/bio/sessions"}/liveness", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Reads liveness status by session id. The id is formatted into the path in the Guid's
		/// default hyphenated form.
		/// </summary>
		public async Task<LivenessSessionStatusModel> GetLivenessSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/sessions"}/liveness/{sessionId}{"/status"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<LivenessSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Completion is addressed by ticket in the body, not by session id in the path, so the
		/// caller must keep the ticket.
		/// </summary>
		public async Task<LivenessSessionStatusModel> CompleteLivenessSessionAsync(string ticket, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(new CompleteBioSessionRequest { Ticket = ticket });
			var response = await SendAsync($"{"api/bio/sessions"}/liveness/completion", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<LivenessSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Enrollment session start. It uses the same pattern as liveness under the enrollment path
		/// segment.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartEnrollmentSessionAsync(StartBioEnrollmentSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/bio/sessions"}/enrollment", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Status of an enrollment session, by session id.
		/// </summary>
		public async Task<BioEnrollmentSessionStatusModel> GetEnrollmentSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/sessions"}/enrollment/{sessionId}{"/status"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioEnrollmentSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Completes an enrollment session by ticket.
		/// </summary>
		public async Task<BioEnrollmentSessionStatusModel> CompleteEnrollmentSessionAsync(string ticket, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(new CompleteBioSessionRequest { Ticket = ticket });
			var response = await SendAsync($"{"api/bio/sessions"}/enrollment/completion", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioEnrollmentSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Authentication session start, under the authentication path segment.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartAuthenticationSessionAsync(StartBioAuthenticationSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/bio/sessions"}/authentication", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Status of an authentication session, by session id.
		/// </summary>
		public async Task<BioAuthenticationSessionStatusModel> GetAuthenticationSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/sessions"}/authentication/{sessionId}{"/status"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioAuthenticationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Completes an authentication session by ticket.
		/// </summary>
		public async Task<BioAuthenticationSessionStatusModel> CompleteAuthenticationSessionAsync(string ticket, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(new CompleteBioSessionRequest { Ticket = ticket });
			var response = await SendAsync($"{"api/bio/sessions"}/authentication/completion", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioAuthenticationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Identification session start, under the identification path segment.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartIdentificationSessionAsync(StartBioIdentificationSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/bio/sessions"}/identification", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Status of an identification session, by session id.
		/// </summary>
		public async Task<BioIdentificationSessionStatusModel> GetIdentificationSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/sessions"}/identification/{sessionId}{"/status"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioIdentificationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Completes an identification session by ticket.
		/// </summary>
		public async Task<BioIdentificationSessionStatusModel> CompleteIdentificationSessionAsync(string ticket, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(new CompleteBioSessionRequest { Ticket = ticket });
			var response = await SendAsync($"{"api/bio/sessions"}/identification/completion", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioIdentificationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Start of an identity-document capture session. The path segment is id-capture, not the
		/// longer method name.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartIdentificationDocumentCaptureSessionAsync(StartIdentificationDocumentCaptureSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/bio/sessions"}/id-capture", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Status of an id-capture session, by session id.
		/// </summary>
		public async Task<IdentificationDocumentCaptureSessionStatusModel> GetIdentificationDocumentCaptureSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/sessions"}/id-capture/{sessionId}{"/status"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<IdentificationDocumentCaptureSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Completes an id-capture session by ticket.
		/// </summary>
		public async Task<IdentificationDocumentCaptureSessionStatusModel> CompleteIdentificationDocumentCaptureSessionAsync(string ticket, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(new CompleteBioSessionRequest { Ticket = ticket });
			var response = await SendAsync($"{"api/bio/sessions"}/id-capture/completion", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<IdentificationDocumentCaptureSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Video identification session start, under the video-identification path segment.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartVideoIdentificationSessionAsync(StartVideoIdentificationSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/bio/sessions"}/video-identification", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Status of a video identification session, by session id.
		/// </summary>
		public async Task<VideoIdentificationSessionStatusModel> GetVideoIdentificationSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/sessions"}/video-identification/{sessionId}{"/status"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<VideoIdentificationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Completes a video identification session by ticket.
		/// </summary>
		public async Task<VideoIdentificationSessionStatusModel> CompleteVideoIdentificationSessionAsync(string ticket, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(new CompleteBioSessionRequest { Ticket = ticket });
			var response = await SendAsync($"{"api/bio/sessions"}/video-identification/completion", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<VideoIdentificationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Result data is addressed by session id alone, with no session type in the path, so it
		/// works for any of the session kinds above.
		/// </summary>
		public async Task<BioSessionResultDataModel> GetSessionResultDataAsync(Guid sessionId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/sessions"}/{sessionId}{"/result-data"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioSessionResultDataModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Details are fetched by session id only, like the result data, with no type segment.
		/// </summary>
		public async Task<BioSessionModel> GetSessionDetailsAsync(Guid sessionId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/sessions"}/{sessionId}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioSessionModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns the raw report body as a stream instead of deserializing it. The caller owns the
		/// stream and should dispose it when done.
		/// </summary>
		public async Task<Stream> OpenResultReportAsync(Guid sessionId, CancellationToken cancellationToken = default) {
			var response = await GetAsync($"{"api/bio/sessions"}/{sessionId}{"/result-report"}", cancellationToken).ConfigureAwait(false);
			return await response.Content.ReadAsStreamAsync();
		}

		/// <summary>
		/// Looks a subject up by identifier through query parameters. A null identifier is omitted,
		/// and nullExpected is always sent because a bool is never null. Identifier "a b" with
		/// nullExpected false yields identifier=a+b and nullExpected=False.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectModel> GetSubjectByIdentifierAsync(string identifier, Guid? subscriptionId = null, bool nullExpected = false, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/bio/subjects"}" + ToQueryString(new { identifier, nullExpected }), httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Looks a subject up by its id, placed in the path.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectModel> GetSubjectByIdAsync(Guid subjectId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/subjects"}/{subjectId}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Fetches an identification document by its own id.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectIdentificationDocumentModel> GetIdentificationDocumentByIdAsync(Guid documentId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/identification-documents"}/{documentId}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectIdentificationDocumentModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Fetches the identification document linked to a subject, through the subject path.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectIdentificationDocumentModel> GetIdentificationDocumentBySubjectIdAsync(Guid subjectId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/subjects"}/{subjectId}{"/identification-document"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectIdentificationDocumentModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Fetches the face linked to a subject, through the subject path.
		/// </summary>
		public async Task<BioSubjectFaceModel> GetFaceBySubjectIdAsync(Guid subjectId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/subjects"}/{subjectId}{"/face"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioSubjectFaceModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Starts an enrollment, then waits for it to finish. The status model returned by
		/// StartEnrollAsync is passed to the poller, which relies on it being a deferrable status
		/// whose response type is BioEnrollmentResponse.
		/// </summary>
		public async Task<BioEnrollmentResponse> EnrollAsync(BioEnrollmentRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			return await pollDeferredCompletionAsync(await StartEnrollAsync(request, subscriptionId, cancellationToken), cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns the first status without waiting. Its Completed, QueryAfter and QueryUrl drive
		/// any later polling.
		/// </summary>
		public async Task<BioEnrollmentStatusModel> StartEnrollAsync(BioEnrollmentRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/bio/enrollments"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioEnrollmentStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Sends queryUrl as given, so it may be the QueryUrl from a status model or the path built
		/// by the Guid overload.
		/// </summary>
		public async Task<BioEnrollmentStatusModel> GetEnrollStatusAsync(string queryUrl, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync(queryUrl, httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioEnrollmentStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Builds the standard status path from the enrollment id and reuses the URL-based
		/// overload.
		/// </summary>
		public Task<BioEnrollmentStatusModel> GetEnrollStatusAsync(Guid enrollmentId, CancellationToken cancellationToken = default) {
			return GetEnrollStatusAsync($"{"api/bio/enrollments"}/{enrollmentId}{"/status"}", cancellationToken);
		}

		/// <summary>
		/// Same start-then-poll flow as EnrollAsync, with identification models.
		/// </summary>
		public async Task<BioIdentificationResponse> IdentifyAsync(BioIdentificationRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			return await pollDeferredCompletionAsync(await StartIdentificationAsync(request, subscriptionId, cancellationToken), cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns the first identification status without waiting for completion.
		/// </summary>
		public async Task<BioIdentificationStatusModel> StartIdentificationAsync(BioIdentificationRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request)
				.WithSubscription(subscriptionId);
			var response = await SendAsync($"{"api/bio/identifications"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioIdentificationStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// URL-based status read. The URL is passed through unchanged, like GetEnrollStatusAsync.
		/// </summary>
		public async Task<BioIdentificationStatusModel> GetIdentificationStatusAsync(string queryUrl, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync(queryUrl, httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioIdentificationStatusModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Builds the identification status path from the id.
		/// </summary>
		public Task<BioIdentificationStatusModel> GetIdentificationStatusAsync(Guid identificationId, CancellationToken cancellationToken = default) {
			return GetIdentificationStatusAsync($"{"api/bio/identifications"}/{identificationId}{"/status"}", cancellationToken);
		}

		/// <summary>
		/// A single request with no polling and no subscription id. The server's answer is returned
		/// directly.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.Authentications.BioAuthenticationResponse> AuthenticateAsync(BioAuthenticationRequest request, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request);
			var response = await SendAsync($"{"api/bio/authentications"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<BioAuthenticationResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Posts a face-matching request that compares an identification document with a face.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.IdentificationDocuments.IdentificationDocumentFaceMatchingResponse> MatchIdentificationDocumentToFaceAsync(IdentificationDocumentFaceMatchingRequest request, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request);
			var response = await SendAsync($"{"api/bio/identification-documents"}/{"face-matching"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<IdentificationDocumentFaceMatchingResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Reads playback data for a video identification, keyed by its session id.
		/// </summary>
		public async Task<Melsano.TelreTo.Api.Bio.VideoIdentifications.VideoIdentificationPlaybackModel> GetVideoIdentificationPlaybackAsync(Guid videoIdentificationSessionId, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/bio/video-identifications"}/{videoIdentificationSessionId}{"/playback"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<VideoIdentificationPlaybackModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Posts two faces for matching and returns the server's comparison.
		/// </summary>
		public async Task<FaceMatchingResponse> MatchFacesAsync(FaceMatchingRequest request, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Post)
				.WithJsonContent(request);
			var response = await SendAsync($"{"api/bio/faces"}/{"matching"}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<FaceMatchingResponse>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Polls until a deferred operation reports Completed. An operation that is already
		/// complete returns its Response at once, without creating any timer. Otherwise the
		/// caller's token is linked with a timer of Options.Bio.DeferredCompletionTimeout, so
		/// either one cancels the wait with an OperationCanceledException. The timer starts only
		/// after the start request has returned.
		/// </summary>
		private async Task<TResponse> pollDeferredCompletionAsync<TResponse>(DeferrableOperationStatus<TResponse> operationStatus, CancellationToken cancellationToken) where TResponse : class {
			if (!operationStatus.Completed) {
				var maxWaitTimeCts = new CancellationTokenSource(Options.Bio.DeferredCompletionTimeout);
				var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, maxWaitTimeCts.Token);
				var linkedCancellationToken = timeoutCts.Token;
				// Each cycle waits QueryAfter before asking again, so QueryAfter must have a value
				// whenever Completed is false. With QueryAfter of 2 seconds and a 30-second
				// timeout, roughly 15 status requests can start before the timer cancels the wait.
				while (!operationStatus.Completed) {
					linkedCancellationToken.ThrowIfCancellationRequested();
					await Task.Delay(operationStatus.QueryAfter.Value, linkedCancellationToken);
					// Follows the QueryUrl from the latest status, which may change between
					// replies. Each reply replaces operationStatus, so the next delay and URL come
					// from the newest answer.
					var response = await SendAsync(operationStatus.QueryUrl, new HttpRequestMessage { Method = HttpMethod.Get }, linkedCancellationToken).ConfigureAwait(false);
					operationStatus = await response.Content.CustomReadAsAsync<DeferrableOperationStatus<TResponse>>(linkedCancellationToken).ConfigureAwait(false);
				}
			}
			return operationStatus.Response;
		}
		
		/// <summary>
		/// Raw model fetch behind GetDocumentAsync(Guid). It is internal, so other classes in the
		/// assembly can get the model without the Document wrapper.
		/// </summary>
		internal async Task<DocumentModel> GetDocumentModelAsync(Guid id, CancellationToken cancellationToken = default) {
			var httpRequest = new HttpRequestMessage()
				.WithMethod(HttpMethod.Get);
			var response = await SendAsync($"{"api/documents"}/{id}", httpRequest, cancellationToken).ConfigureAwait(false);
			return await response.Content.CustomReadAsAsync<DocumentModel>(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Builds a query string from the public properties of obj's runtime type, including
		/// anonymous types. Null values are skipped, and others are converted with ToString, so
		/// numbers and dates follow the current culture. The collection encodes names and values.
		/// When no property has a value, it returns an empty string with no leading "?", so callers
		/// can append the result to a path unconditionally.
		/// </summary>
		internal static string ToQueryString(object obj) {
			var query = HttpUtility.ParseQueryString(string.Empty);
			foreach (var prop in obj.GetType().GetProperties()) {
				var val = prop.GetValue(obj);
				if (val != null) query[prop.Name] = val.ToString();
			}
			if (query.Count == 0) return string.Empty;
			return "?" + query.ToString();
		}

	}

}
