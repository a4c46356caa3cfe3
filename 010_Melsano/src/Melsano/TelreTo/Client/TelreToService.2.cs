/*
 * Wraps a lower-level HTTP client with typed calls for signature sessions, documents, document
 * keys, file validation, certificates, applications, PDF stamping, legacy signature and
 * authentication, and biometric (bio) operations. Nearly every public method follows one path:
 * build an HttpRequestMessage with extension helpers, send it through the shared SendAsync so the
 * instance's request tags are attached, then deserialize the JSON body with CustomReadAsAsync.
 * Tags are fixed per instance: WithTags returns a new service that shares the same underlying
 * client but carries a merged tag set. Long-running enrollment and identification calls start an
 * operation and then poll its status URL until it completes or a configured timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melsano.TelreTo.Api.Bio.Authentications;
using Melsano.TelreTo.Api.Bio.Enrollments;
using Melsano.TelreTo.Api.Bio.Faces;
using Melsano.TelreTo.Api.Bio.Identifications;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Api.Bio.VideoIdentifications;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authentication;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.FileValidation;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.ApplicationKeys;
using Microsoft.Extensions.Options;

using ApplicationData = Melsano.Spa.Api.Applications.ApplicationData<
    Melsano.TelreTo.Api.Authorization.AuthorizationData,
    Melsano.TelreTo.Api.Authorization.RootAuthorizationData,
    Melsano.TelreTo.Api.Roles,
    Melsano.TelreTo.Api.RootRoles>;
using ApplicationModel = Melsano.TelreTo.Api.Applications.ApplicationModel;

namespace Melsano.TelreTo.Client {

    /// <summary>
    /// Serves both the signature-side ITelreToService and the IRestBioService through one
    /// implementation, so the explicit WithTags implementations for the two interfaces share a
    /// single merge routine and return the same concrete type. Instances are treated as immutable
    /// with respect to tags: no member of the class changes the tags collection after construction.
    /// </summary>
    internal class TelreToService : ITelreToService, ITagHandler<ITelreToService>, IRestBioService, ITagHandler<IRestBioService> {

        /// <summary>
        /// Shared HTTP transport. Tagged copies made by withTags reuse this same instance, so
        /// options and connection handling are common to the original and every derived service.
        /// </summary>
        private readonly TelreToHttpClient underlyingService;
        /// <summary>
        /// Tags sent with every request made through SendAsync and GetAsync. The field is assigned
        /// only in the constructors, and withTags always builds a fresh collection instead of
        /// writing into this one.
        /// </summary>
        private readonly NameValueCollection tags;

        /// <summary>
        /// Read straight from the underlying client each time, so the constructor, the polling
        /// timeout and any other caller see the client's current options rather than a copy.
        /// </summary>
        public TelreToOptions Options {
            get { 
                return underlyingService.Options;
            }
        }

        /// <summary>
        /// Public entry point. It starts from an empty case-insensitive tag set and, when the
        /// options define standard request tags, uses those instead, so every request from this
        /// instance carries them by default.
        /// </summary>
        public TelreToService(TelreToHttpClient underlyingService) {
            this.underlyingService = underlyingService;
            // Case-insensitive comparison means keys differing only in letter case, such as "Env"
            // and "env", are stored under one key.
            tags = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (Options.StandardRequestTags != null) {
                // Replaces the empty collection with the converted standard tags; the collection
                // returned by the conversion helper is used as it comes back.
                tags = Options.StandardRequestTags.ToNameValueCollection();
            }
        }

        /// <summary>
        /// Used only by withTags to build a derived instance around an already merged collection,
        /// with no re-reading of the standard tags from options.
        /// </summary>
        private TelreToService(TelreToHttpClient underlyingService, NameValueCollection tags) {
            this.underlyingService = underlyingService;
            this.tags = tags;
        }

        /// <summary>
        /// Returns the same instance when there is nothing to add, which avoids an allocation for
        /// null or empty input. Otherwise the current tags are copied and the new ones appended, so
        /// the original instance keeps its tags unchanged.
        /// </summary>
        private TelreToService withTags(NameValueCollection newTags) {
            if (newTags == null || newTags.Count == 0) {
                return this;
            }
            // Copying first keeps this instance's collection untouched; callers holding the
            // original service still send only the old tags.
            NameValueCollection mergedTags = new NameValueCollection(tags);
            foreach (var key in newTags.AllKeys) {
                foreach (var value in newTags.GetValues(key)) {
                    // NameValueCollection.Add appends rather than replaces: with current tags
                    // env=a and new tags env=b, the merged key env holds both a and b, and a
                    // repeated value is stored twice.
                    mergedTags.Add(key, value);
                }
            }
            return new TelreToService(underlyingService, mergedTags);
        }

        /// <summary>
        /// Explicit interface implementation so ITelreToService callers get a tagged copy typed as
        /// that interface.
        /// </summary>
        ITelreToService ITagHandler<ITelreToService>.WithTags(NameValueCollection tags) {
            return withTags(tags);
        }

        /// <summary>
        /// Same merge as above, exposed through the bio interface; both return the shared concrete
        /// type.
        /// </summary>
        IRestBioService ITagHandler<IRestBioService>.WithTags(NameValueCollection tags) {
            return withTags(tags);
        }

        /// <summary>
        /// Single funnel for outgoing requests. It adds this instance's tags, converted to a
        /// dictionary, before handing the request to the underlying client, so any method that
        /// bypasses this call sends no tags.
        /// </summary>
        protected Task<HttpResponseMessage> SendAsync(string requestUri, HttpRequestMessage request, CancellationToken cancellationToken = default) {
            return underlyingService.SendAsync(requestUri, request, tags?.ToDictionary(), cancellationToken);
        }

        /// <summary>
        /// Shortcut for a plain GET with no body or subscription; it still attaches the instance's
        /// tags. In the shown code only the result-report download uses it.
        /// </summary>
        protected Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken = default) {
            return underlyingService.SendAsync(requestUri, new HttpRequestMessage { Method = HttpMethod.Get }, tags?.ToDictionary(), cancellationToken);
        }


        /// <summary>
        /// Creates a signature session. Before sending, it folds optional document metadata and a
        /// list of documents into the request object itself, so the caller's request instance is
        /// modified and keeps these additions after the call.
        /// </summary>
        public async Task<CreateSignatureSessionResponse> CreateSignatureSessionAsync(CreateSignatureSessionRequest request, Guid? subscriptionId = null, NameValueCollection documentMetadata = null, List<SignatureSessionDocumentToSign> documents = null, CancellationToken cancellationToken = default) {
            if (documentMetadata != null) {
                // The dictionary is created only when the request has none, so metadata already on
                // the request is kept and the extra entries are filled into it.
                request.DocumentMetadata ??= new Dictionary<string, List<string>>();
                request.DocumentMetadata.FillFrom(documentMetadata);
            }
            // A null or empty list leaves request.Documents as the caller set it; otherwise the
            // converted documents are appended after any documents already present.
            if (documents != null && documents.Any()) {
                request.Documents ??= new List<SignatureSessionDocumentData>();
                foreach (var doc in documents) {
                    var documentData = new SignatureSessionDocumentData {
                        Id = doc.Id,
                        DocumentKey = doc.DocumentKey,
                        Metadata = doc.Metadata?.ToDictionary(), 
                        SignatureType = doc.SignatureType,
                        CmsSignatureOptions = doc.CmsSignatureOptions,
                        PdfSignatureOptions = doc.PdfSignatureOptions
                    };
                    // Files are resolved one at a time in list order, each awaited before the next
                    // document is built. Documents without a File are sent with only their key,
                    // metadata and signature settings.
                    if (doc.File != null) { 
                        // Turns the local file description into a blob token, a URL or inline
                        // content, whichever the reference provides first.
                        documentData.File = await UploadOrReferenceAsync(doc.File);
                    }
                    request.Documents.Add(documentData);
                }
            }
            // The body is serialized after the loop, so it includes every metadata entry and
            // document added above.
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/signature-sessions", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<CreateSignatureSessionResponse>(cancellationToken).ConfigureAwait(false);
        }


        // BEGIN restbio methods

        public async Task<Melsano.Spa.Api.PaginatedSearchResponse<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectSummary>> ListSubjectsPaginatedAsync(Melsano.TelreTo.Api.Bio.Subjects.ListBioSubjectsPaginatedRequest request, CancellationToken cancellationToken = default) {
            // Every non-null public property of the request object becomes a query parameter
            // through ToQueryString; a request with all properties null produces the bare path.
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync("api/bio/subjects/list" + ToQueryString(request), req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.Spa.Api.PaginatedSearchResponse<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectSummary>>(cancellationToken).ConfigureAwait(false);
        }

        // END restbio methods

        public async Task<SignatureSession> GetSignatureSessionAsync(Guid id, CancellationToken cancellationToken = default) {
            // Fetches the session model and wraps it together with this service instance, so later
            // calls made through the returned object go through this instance and carry its tags.
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/signature-sessions/{id}", req, cancellationToken).ConfigureAwait(false);
            var model = await response.Content.CustomReadAsAsync<SignatureSessionModel>(cancellationToken).ConfigureAwait(false);
            return new SignatureSession(this, model); 
        }

        public async Task<Document> GetDocumentAsync(Guid id, CancellationToken cancellationToken = default) {
            // Two steps: a network fetch of the model, then the local wrapping overload below.
            var model = await GetDocumentModelAsync(id, cancellationToken);
            return await GetDocumentAsync(model, cancellationToken);
        }

        /// <summary>
        /// Does no I/O; the Task is already completed. It exists so that callers holding a model
        /// get the same wrapper type as a fetch by id.
        /// </summary>
        public Task<Document> GetDocumentAsync(DocumentModel model, CancellationToken cancellationToken = default) {
            return Task.FromResult(new Document(this, model));
        }

        public async Task<List<Signer>> GetDocumentSignersAsync(Guid id, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/documents/{id}/signers", req, cancellationToken).ConfigureAwait(false);
            var models = await response.Content.CustomReadAsAsync<List<SignerModel>>(cancellationToken).ConfigureAwait(false);
            // Each signer model is wrapped with this service; an empty JSON list yields an empty
            // result list.
            return models.ConvertAll(m => new Signer(this, m));
        }

        public async Task<Document> FindDocumentByKeyAsync(string key, CancellationToken cancellationToken = default) {
            // Rejects null or empty keys before any request is made.
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("The key cannot be empty", nameof(key));
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            // The key is trimmed and URL-encoded so it stays a single path segment: " AB 12 "
            // becomes "AB 12" and then "AB+12", since WebUtility.UrlEncode writes spaces as plus
            // signs.
            var response = await SendAsync($"api/documents/keys/{WebUtility.UrlEncode(key.Trim())}", req, cancellationToken).ConfigureAwait(false);
            var result = await response.Content.CustomReadAsAsync<DocumentQueryResponse>(cancellationToken).ConfigureAwait(false);
            // A response marked as not found gives null rather than an exception; only a found
            // result is wrapped as a Document.
            if (!result.Found) return null;
            return await GetDocumentAsync(result.Document);
        }

        /// <summary>
        /// Same trim, encode and empty-key rules as FindDocumentByKeyAsync, but the response is
        /// always wrapped, found or not, so callers inspect the returned result instead of testing
        /// for null.
        /// </summary>
        public async Task<DocumentKeyQueryResult> FindDocumentKeyAsync(string key, CancellationToken cancellationToken = default) {
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("The key cannot be empty", nameof(key));
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/document-keys/{WebUtility.UrlEncode(key.Trim())}", req, cancellationToken).ConfigureAwait(false);
            var result = await response.Content.CustomReadAsAsync<DocumentKeyQueryResponse>(cancellationToken).ConfigureAwait(false);
            return new DocumentKeyQueryResult(this, result);
        }

        /// <summary>
        /// Delegates directly to the underlying client rather than through SendAsync, so this
        /// instance's tags are not passed with the read.
        /// </summary>
        public async Task<Stream> OpenReadAsync(string location, CancellationToken cancellationToken = default) {
            return await underlyingService.OpenReadAsync(location, cancellationToken);
        }

        /// <summary>
        /// Buffers the whole stream into one array and disposes the stream when done, even if
        /// reading throws. Large content is held entirely in memory.
        /// </summary>
        public async Task<byte[]> GetContentAsync(string location, CancellationToken cancellationToken = default) {
            using (var stream = await OpenReadAsync(location, cancellationToken)) {
                return await stream.ReadToEndAsync(cancellationToken);
            }
        }

        /// <summary>
        /// GET on the file-validation route; the subscription id, when given, is attached by the
        /// WithSubscription helper.
        /// </summary>
        public async Task<FileValidationOptions> GetFileValidationOptions(Guid? subscriptionId = null,
            CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Get)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/file-validation", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<FileValidationOptions>(cancellationToken).ConfigureAwait(false);
        }


        /// <summary>
        /// POST on the same route as GetFileValidationOptions; only the file's description, not its
        /// bytes, is sent in the body.
        /// </summary>
        public async Task<ValidateFileResponse> ValidateFileAsync(FileDescription fileInfo, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(fileInfo)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/file-validation", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<ValidateFileResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the description from a local file. The MIME type is guessed from the file name's
        /// extension by the MimeTypesMap library, not from the content, and reading FileInfo.Length
        /// throws FileNotFoundException if the file does not exist.
        /// </summary>
        public Task<ValidateFileResponse> ValidateFileAsync(FileInfo fileInfo, Guid? subscriptionId = null,
            CancellationToken cancellationToken = default) {
            var request = new FileDescription {
                Name = fileInfo.Name,
                Length = fileInfo.Length,
                ContentType = HeyRed.Mime.MimeTypesMap.GetMimeType(fileInfo.Name),
            };
            return ValidateFileAsync(request, subscriptionId, cancellationToken);
        }

    
        /// <summary>
        /// Convenience overload that wraps raw certificate bytes in a request and forwards
        /// subscription and cancellation unchanged.
        /// </summary>
        public Task<UploadCertificateResponse> UploadCertificateAsync(byte[] certContent, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            return UploadCertificateAsync(new UploadCertificateRequest {Certificate = certContent}, subscriptionId, cancellationToken);
        }

        public async Task<UploadCertificateResponse> UploadCertificateAsync(UploadCertificateRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/certificates", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<UploadCertificateResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A null metadata collection stays null in the request rather than becoming an empty
        /// dictionary.
        /// </summary>
        public async Task<DocumentKeyModel> AllocateDocumentKeyAsync(NameValueCollection provisionalMetadata = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var request = new AllocateDocumentKeyRequest {
                ProvisionalMetadata = provisionalMetadata?.ToDictionary(),
            };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/document-keys", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<DocumentKeyModel>(cancellationToken).ConfigureAwait(false);
        }
        
        /// <summary>
        /// The count is sent unchecked; any limits on it are left to the server. The response is
        /// read as a list of key models.
        /// </summary>
        public async Task<List<DocumentKeyModel>> AllocateDocumentKeysAsync(int count, NameValueCollection provisionalMetadata = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var request = new AllocateDocumentKeyBatchRequest {
                Count = count,
                ProvisionalMetadata = provisionalMetadata?.ToDictionary(),
            };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/document-keys/batch", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<List<DocumentKeyModel>>(cancellationToken).ConfigureAwait(false);
        }
        
        
        /// <summary>
        /// Creates an application with the given roles and an empty root-role list. Default
        /// document metadata is not part of the creation body; when supplied it is sent by a second
        /// PUT, so the application already exists if that second call fails.
        /// </summary>
        public async Task<ApplicationModel> CreateApplicationAsync(string name, IEnumerable<Roles> roles, NameValueCollection defaultDocumentMetadata = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(new ApplicationData {
                    Name = name,
                    AuthorizationData = new Melsano.TelreTo.Api.Authorization.AuthorizationData {
                        Roles = roles,
                    },
                    RootAuthorizationData = new Melsano.TelreTo.Api.Authorization.RootAuthorizationData {
                        Roles = new List<RootRoles>(),
                    },
                })
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/applications", req, cancellationToken).ConfigureAwait(false);
            // The created model's Id is needed for the metadata update that follows.
            var appModel = await response.Content.CustomReadAsAsync<ApplicationModel>(cancellationToken).ConfigureAwait(false);
            if (defaultDocumentMetadata != null) {
                // The subscription id is not passed to this update, and the method returns the
                // model from the create call, not the metadata the update returns.
                await UpdateApplicationDefaultDocumentMetadataAsync(appModel.Id, defaultDocumentMetadata, cancellationToken);
            }
            return appModel;
        }

        /// <summary>
        /// When description is null or empty, a text built from the current time with the "u"
        /// format is used; for a DateTimeOffset that format converts to UTC and ends with Z. A null
        /// expiresOn is sent as null.
        /// </summary>
        public async Task<CreateApplicationApiKeyResponse> CreateApplicationKeyAsync(Guid applicationId, DateTimeOffset? expiresOn = null, string description = null, CancellationToken cancellationToken = default) {
            var request = new CreateApplicationApiKeyRequest {
                Description = !string.IsNullOrEmpty(description) ? description : $"Generated on {DateTimeOffset.Now:u}",
                ExpiresOn = expiresOn
            };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request);
            var response = await SendAsync($"api/applications/{applicationId}/api-keys", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<CreateApplicationApiKeyResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs two requests in order: create the application (plus its optional metadata update),
        /// then create a key with no expiry and the generated description. Only the key string is
        /// taken from the key response.
        /// </summary>
        public async Task<(ApplicationModel App, string Key)> CreateApplicationAndKeyAsync(string name, IEnumerable<Roles> roles, NameValueCollection defaultDocumentMetadata = null, Guid? subscriptionId = null,
            CancellationToken cancellationToken = default) {
            var app = await CreateApplicationAsync(name, roles, defaultDocumentMetadata, subscriptionId, cancellationToken);
            var result = await CreateApplicationKeyAsync(app.Id, null, null, cancellationToken);
            return (App: app, Key: result.Key);
        }


        /// <summary>
        /// The method is set to GET twice, once in the initializer and again by WithMethod; both
        /// set the same value.
        /// </summary>
        public async Task<NameValueCollection> GetApplicationDefaultDocumentMetadataAsync(Guid applicationId, CancellationToken cancellationToken = default) {
            var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                }
                .WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/applications/{applicationId}/default-document-metadata", request, cancellationToken ).ConfigureAwait(false);
            var defaultDocumentMetadata = await response.Content.CustomReadAsAsync<Dictionary<string, List<string>>>(cancellationToken).ConfigureAwait(false);
            // The JSON map of key to value list is converted back to a NameValueCollection for
            // callers.
            return defaultDocumentMetadata.ToNameValueCollection();
        }

        /// <summary>
        /// Null input throws ArgumentNullException before any request is built; the ?? throw works
        /// because the null-conditional yields null for a null collection.
        /// </summary>
        public async Task<NameValueCollection> UpdateApplicationDefaultDocumentMetadataAsync(Guid applicationId, NameValueCollection defaultDocumentMetadata, CancellationToken cancellationToken = default) {
            var metadata = defaultDocumentMetadata?.ToDictionary() ?? throw new ArgumentNullException(nameof(defaultDocumentMetadata));
            var request = new HttpRequestMessage()
                .WithMethod(HttpMethod.Put)
                .WithJsonContent(metadata);
            // PUT to the same route that GetApplicationDefaultDocumentMetadataAsync reads; the
            // metadata the server sends back is returned, converted the same way.
            var response = await SendAsync($"api/applications/{applicationId}/default-document-metadata", request, cancellationToken ).ConfigureAwait(false);
            var newDefaultDocumentMetadata = await response.Content.CustomReadAsAsync<Dictionary<string, List<string>>>(cancellationToken).ConfigureAwait(false);
            return newDefaultDocumentMetadata.ToNameValueCollection();
        }
        
        #region Legacy Signature

        /// <summary>
        /// First step of the two-step legacy signature. The file is resolved before the request is
        /// built; a null options object leaves every optional signature setting null.
        /// </summary>
        public async Task<PrepareSignatureResult> PrepareSignatureAsync(FileReference file, CertificateReference certificate, PrepareSignatureOptions options = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var fileModel = await UploadOrReferenceAsync(file, cancellationToken);
            var request = new PrepareSignatureRequest {
                File = fileModel,
                Certificate = certificate.ToModel(),
                DocumentKey = options?.DocumentKey,
                SecurityContextId = options?.SecurityContextId,
                SignatureType = options?.SignatureType,
                CmsSignatureOptions = options?.CmsSignatureOptions,
                PdfSignatureOptions = options?.PdfSignatureOptions,
                XmlSignatureOptions = options?.XmlSignatureOptions,
            };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/signature", req, cancellationToken).ConfigureAwait(false);
            var responseObj = await response.Content.CustomReadAsAsync<PrepareSignatureResponse>(cancellationToken).ConfigureAwait(false);
            if (!responseObj.Success) {
                // An unsuccessful response becomes a PrepareSignatureException carrying the
                // failure code, certificate and validation results. Failure.Value throws
                // InvalidOperationException if the server leaves the failure code empty.
                throw new PrepareSignatureException(responseObj.Failure.Value, responseObj.Certificate, responseObj.ValidationResults);
            }
            return new PrepareSignatureResult(responseObj);
        }


        /// <summary>
        /// Second step: the state string from the prepare step is sent back with the signature
        /// bytes, and the resulting document model is wrapped with this service. No subscription id
        /// is attached.
        /// </summary>
        public async Task<Document> CompleteSignatureAsync(string state, byte[] signature, CancellationToken cancellationToken = default) {
            var request = new CompleteSignatureRequestV2 {
                State = state,
                Signature = signature,
            };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request);
            var response = await SendAsync("api/signature/completion", req, cancellationToken).ConfigureAwait(false);
            var documentModel = await response.Content.CustomReadAsAsync<DocumentModel>(cancellationToken).ConfigureAwait(false);
            return new Document(this, documentModel);
        }

        #endregion

        /// <summary>
        /// Resolves the file the same way as signing. ReturnTimestampModels defaults to false when
        /// options is null or leaves it unset; the other optional fields are sent as null.
        /// </summary>
        public async Task<ExtendArchivalSignatureResult> ExtendArchivalSignatureAsync(FileReference file, ExtendArchivalSignatureOptions options = null,  Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var fileModel = await UploadOrReferenceAsync(file, cancellationToken);
            var request = new ExtendArchivalSignatureRequest {
                File = fileModel,
                MinActiveTimestampValidityDays = options?.MinActiveTimestampValidityDays,
                SecurityContextId = options?.SecurityContextId,
                ReturnTimestampModels = options?.ReturnTimestampModels ?? false,
            };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/signature/archival-extension", req, cancellationToken).ConfigureAwait(false);
            var responseObj = await response.Content.CustomReadAsAsync<ExtendArchivalSignatureResponse>(cancellationToken).ConfigureAwait(false);
            return new ExtendArchivalSignatureResult(this, responseObj);
        }

        /// <summary>
        /// Chooses how a file reaches the server, by priority: a non-empty blob token wins, then a
        /// non-empty URL, and only when both are missing are the bytes read and sent inline. For a
        /// file that has both a token and a URL, only the token is sent.
        /// </summary>
        protected async Task<FileReferenceModel> UploadOrReferenceAsync(FileReference file, CancellationToken cancellationToken = default) {
            var model = new FileReferenceModel();
            if (!string.IsNullOrEmpty(file.BlobToken)) {
                model.BlobToken = file.BlobToken;
            } else if (!string.IsNullOrEmpty(file.Url)) {
                model.Url = file.Url;
            } else {
                // Only this branch reads file content, so referenced files never load their bytes
                // into memory.
                model.Content = await file.GetContentAsync(cancellationToken);
            }
            // Name, MIME type and length are copied whichever branch was taken.
            model.Name = file.Name;
            model.MimeType = file.MimeType;
            model.Length = file.Length;
            return model;
        }

        #region ListUnusedDocumentKeys

        /// <summary>
        /// Lists document keys that are still unused, optionally filtered by one metadata name and
        /// value pair. Without a filter the query string stays empty and the bare route is called.
        /// </summary>
        public async Task<List<DocumentKeySummary>> ListUnusedDocumentKeysAsync(MetadataFilter? metadataFilter = null,
            Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var queryString = "";
            if (metadataFilter != null) {
                // A filter needs both parts; an empty name or value throws before any request.
                if (string.IsNullOrEmpty(metadataFilter.Value.Name)) throw new ArgumentException("The metadata filter name cannot be empty", nameof(metadataFilter));
                if (string.IsNullOrEmpty(metadataFilter.Value.Value)) throw new ArgumentException("The metadata filter value cannot be empty", nameof(metadataFilter));
                // Both parts are escaped with Uri.EscapeDataString: name dept and value "a b" give
                // "?metadataName=dept&metadataValue=a%20b".
                queryString = $"?metadataName={Uri.EscapeDataString(metadataFilter.Value.Name)}&metadataValue={Uri.EscapeDataString(metadataFilter.Value.Value)}";
            }
            var req = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                }
                .WithSubscription(subscriptionId);
            var response = await SendAsync($"api/document-keys/unused{queryString}", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<List<DocumentKeySummary>>(cancellationToken).ConfigureAwait(false);
        }

        #endregion

        /// <summary>
        /// Options is read without a null check, so callers must supply it. The file is resolved
        /// first, then only the listed stamp settings are copied into the request.
        /// </summary>
        public async Task<StampPdfResult> StampPdfAsync(FileReference file, StampPdfOptions options,  CancellationToken cancellationToken = default) {
            var fileModel = await UploadOrReferenceAsync(file, cancellationToken);
            var request = new StampPdfRequest {
                File = fileModel,
                TimestampTier = options.TimestampTier,
                CustomSignatureFieldName = options.CustomSignatureFieldName,
                Reason = options.Reason,
                ForceBlobResult = options.ForceBlobResult,
                VisualRepresentation = options.VisualRepresentation,
            };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request);
            var response = await SendAsync("api/pdf/stamp", req, cancellationToken).ConfigureAwait(false);
            var responseObj = await response.Content.CustomReadAsAsync<StampPdfResponse>(cancellationToken).ConfigureAwait(false);
            return new StampPdfResult(this, responseObj);
        }


        #region Legacy Authentication

        /// <summary>
        /// Starts the legacy certificate authentication on the v2 route; the null parameters are
        /// sent as null in the request body.
        /// </summary>
        public async Task<PrepareAuthenticationResult> PrepareAuthenticationAsync(Guid? securityContextId = null, bool? ignoreRevocationStatusUnknown = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var request = new PrepareAuthenticationRequest {
                SecurityContextId = securityContextId,
                IgnoreRevocationStatusUnknown = ignoreRevocationStatusUnknown,
            };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/v2/authentication", req, cancellationToken).ConfigureAwait(false);
            var responseObj = await response.Content.CustomReadAsAsync<PrepareAuthenticationResponse>(cancellationToken).ConfigureAwait(false);
            return new PrepareAuthenticationResult(responseObj);
        }

        /// <summary>
        /// All three inputs are checked before the request: an empty state, or a null or
        /// zero-length certificate or signature, throws ArgumentException. The state comes from the
        /// prepare step.
        /// </summary>
        public async Task<AuthenticationResult> CompleteAuthenticationAsync(string state, byte[] certificate, byte[] signature, CancellationToken cancellationToken = default) {
            if (string.IsNullOrEmpty(state)) throw new ArgumentException("The state cannot be empty", nameof(state));
            if (certificate == null || certificate.Length == 0) throw new ArgumentException("The certificate cannot be empty", nameof(certificate));
            if (signature == null || signature.Length == 0) throw new ArgumentException("The signature cannot be empty", nameof(signature));
            var request = new CompleteAuthenticationRequest {
                State = state,
                Certificate = certificate,
                Signature = signature,
            };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request);
            var response = await SendAsync("api/v2/authentication/completion", req, cancellationToken).ConfigureAwait(false);
            var responseObj = await response.Content.CustomReadAsAsync<CompleteAuthenticationResponse>(cancellationToken).ConfigureAwait(false);
            return new AuthenticationResult(responseObj);
        }

        #endregion
        #region RestBio

        /// <summary>
        /// Bio session calls come in groups of three per session kind: start (POST, optionally with
        /// a subscription), status (GET by session id) and completion (POST of a ticket). Liveness
        /// is the first group; each start returns the same response type.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartLivenessSessionAsync(Melsano.TelreTo.Api.Bio.Sessions.StartLivenessSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/bio/sessions/liveness", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Status is read by session id from the path; no subscription is attached.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Sessions.LivenessSessionStatusModel> GetLivenessSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/sessions/liveness/{sessionId}/status", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<LivenessSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Completion identifies the session by the ticket string in the body, not by id.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Sessions.LivenessSessionStatusModel> CompleteLivenessSessionAsync(string ticket, CancellationToken cancellationToken = default) {
            var body = new Melsano.TelreTo.Api.Bio.Sessions.CompleteBioSessionRequest { Ticket = ticket };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(body);
            var response = await SendAsync("api/bio/sessions/liveness/completion", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.LivenessSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Enrollment session start; same pattern as the liveness start but on the enrollment
        /// route.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartEnrollmentSessionAsync(Melsano.TelreTo.Api.Bio.Sessions.StartBioEnrollmentSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/bio/sessions/enrollment", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads enrollment session status by id.
        /// </summary>
        public async Task<BioEnrollmentSessionStatusModel> GetEnrollmentSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/sessions/enrollment/{sessionId}/status", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioEnrollmentSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Ticket-based completion for an enrollment session.
        /// </summary>
        public async Task<BioEnrollmentSessionStatusModel> CompleteEnrollmentSessionAsync(string ticket, CancellationToken cancellationToken = default) {
            var body = new Melsano.TelreTo.Api.Bio.Sessions.CompleteBioSessionRequest { Ticket = ticket };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(body);
            var response = await SendAsync("api/bio/sessions/enrollment/completion", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioEnrollmentSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Authentication session start; the body type is specific to authentication, the response
        /// shape is shared.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartAuthenticationSessionAsync(Melsano.TelreTo.Api.Bio.Sessions.StartBioAuthenticationSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/bio/sessions/authentication", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads authentication session status by id.
        /// </summary>
        public async Task<BioAuthenticationSessionStatusModel> GetAuthenticationSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/sessions/authentication/{sessionId}/status", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioAuthenticationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Ticket-based completion for an authentication session.
        /// </summary>
        public async Task<BioAuthenticationSessionStatusModel> CompleteAuthenticationSessionAsync(string ticket, CancellationToken cancellationToken = default) {
            var body = new Melsano.TelreTo.Api.Bio.Sessions.CompleteBioSessionRequest { Ticket = ticket };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(body);
            var response = await SendAsync("api/bio/sessions/authentication/completion", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioAuthenticationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Identification session start, same pattern.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartIdentificationSessionAsync(StartBioIdentificationSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/bio/sessions/identification", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads identification session status by id.
        /// </summary>
        public async Task<BioIdentificationSessionStatusModel> GetIdentificationSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/sessions/identification/{sessionId}/status", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioIdentificationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Ticket-based completion for an identification session.
        /// </summary>
        public async Task<BioIdentificationSessionStatusModel> CompleteIdentificationSessionAsync(string ticket, CancellationToken cancellationToken = default) {
            var body = new Melsano.TelreTo.Api.Bio.Sessions.CompleteBioSessionRequest { Ticket = ticket };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(body);
            var response = await SendAsync("api/bio/sessions/identification/completion", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioIdentificationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Identification document capture uses the shorter id-capture route segment.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartIdentificationDocumentCaptureSessionAsync(StartIdentificationDocumentCaptureSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/bio/sessions/id-capture", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads id-capture session status by id.
        /// </summary>
        public async Task<IdentificationDocumentCaptureSessionStatusModel> GetIdentificationDocumentCaptureSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/sessions/id-capture/{sessionId}/status", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<IdentificationDocumentCaptureSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Ticket-based completion for an id-capture session.
        /// </summary>
        public async Task<IdentificationDocumentCaptureSessionStatusModel> CompleteIdentificationDocumentCaptureSessionAsync(string ticket, CancellationToken cancellationToken = default) {
            var body = new Melsano.TelreTo.Api.Bio.Sessions.CompleteBioSessionRequest { Ticket = ticket };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(body);
            var response = await SendAsync("api/bio/sessions/id-capture/completion", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<IdentificationDocumentCaptureSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Video identification session start, same pattern.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse> StartVideoIdentificationSessionAsync(StartVideoIdentificationSessionRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/bio/sessions/video-identification", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Sessions.StartBioSessionResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads video identification session status by id.
        /// </summary>
        public async Task<VideoIdentificationSessionStatusModel> GetVideoIdentificationSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/sessions/video-identification/{sessionId}/status", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<VideoIdentificationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Ticket-based completion for a video identification session.
        /// </summary>
        public async Task<VideoIdentificationSessionStatusModel> CompleteVideoIdentificationSessionAsync(string ticket, CancellationToken cancellationToken = default) {
            var body = new Melsano.TelreTo.Api.Bio.Sessions.CompleteBioSessionRequest { Ticket = ticket };
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(body);
            var response = await SendAsync("api/bio/sessions/video-identification/completion", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<VideoIdentificationSessionStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Result data is read by session id on a route that does not name the session kind.
        /// </summary>
        public async Task<BioSessionResultDataModel> GetSessionResultDataAsync(Guid sessionId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/sessions/{sessionId}/result-data", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioSessionResultDataModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the raw response body as a stream instead of deserializing it; the caller is
        /// responsible for disposing it.
        /// </summary>
        public async Task<System.IO.Stream> OpenResultReportAsync(Guid sessionId, CancellationToken cancellationToken = default) {
            var response = await GetAsync($"api/bio/sessions/{sessionId}/result-report", cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsStreamAsync();
        }

        public async Task<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectModel> GetSubjectByIdentifierAsync(string identifier, Guid? subscriptionId = null, bool nullExpected = false, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get).WithSubscription(subscriptionId);
            // Builds the query from an anonymous object: identifier "abc" and nullExpected false
            // give "?identifier=abc&nullExpected=False". A null identifier is dropped, leaving
            // only nullExpected.
            var response = await SendAsync("api/bio/subjects" + ToQueryString(new { identifier, nullExpected }), req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Subject lookup by id in the path, with no subscription.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectModel> GetSubjectByIdAsync(Guid subjectId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/subjects/{subjectId}", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Subjects.BioSubjectModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Identification document lookup by its own id.
        /// </summary>
        public async Task<BioSubjectIdentificationDocumentModel> GetIdentificationDocumentByIdAsync(Guid documentId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/identification-documents/{documentId}", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioSubjectIdentificationDocumentModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Same document type, looked up through its owning subject.
        /// </summary>
        public async Task<BioSubjectIdentificationDocumentModel> GetIdentificationDocumentBySubjectIdAsync(Guid subjectId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/subjects/{subjectId}/identification-document", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioSubjectIdentificationDocumentModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Face data for a subject, looked up by subject id.
        /// </summary>
        public async Task<BioSubjectFaceModel> GetFaceBySubjectIdAsync(Guid subjectId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/subjects/{subjectId}/face", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioSubjectFaceModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Blocking-style enrollment: starts the operation, then polls until it completes or the
        /// timeout from options passes. Use StartEnrollAsync to get the status without waiting.
        /// </summary>
        public async Task<BioEnrollmentResponse> EnrollAsync(BioEnrollmentRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var operationStatus = await StartEnrollAsync(request, subscriptionId, cancellationToken);
            return await pollDeferredCompletionAsync(operationStatus, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only starts the enrollment; the returned status may already be complete or may carry a
        /// query URL and delay for polling.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Enrollments.BioEnrollmentStatusModel> StartEnrollAsync(BioEnrollmentRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/bio/enrollments", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Enrollments.BioEnrollmentStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the URL as given, so it must be a path the underlying client accepts, such as the
        /// query URL from an earlier status.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Enrollments.BioEnrollmentStatusModel> GetEnrollStatusAsync(string queryUrl, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync(queryUrl, req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Enrollments.BioEnrollmentStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the standard status path from an enrollment id and reuses the URL overload.
        /// </summary>
        public Task<Melsano.TelreTo.Api.Bio.Enrollments.BioEnrollmentStatusModel> GetEnrollStatusAsync(Guid enrollmentId, CancellationToken cancellationToken = default) {
            return GetEnrollStatusAsync($"api/bio/enrollments/{enrollmentId}/status", cancellationToken);
        }

        /// <summary>
        /// Same start-then-poll flow as EnrollAsync, for identification.
        /// </summary>
        public async Task<BioIdentificationResponse> IdentifyAsync(BioIdentificationRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var operationStatus = await StartIdentificationAsync(request, subscriptionId, cancellationToken);
            return await pollDeferredCompletionAsync(operationStatus, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts an identification without waiting for it to finish.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Identifications.BioIdentificationStatusModel> StartIdentificationAsync(BioIdentificationRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await SendAsync("api/bio/identifications", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Identifications.BioIdentificationStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Identification status by an arbitrary URL, typically one returned by the server.
        /// </summary>
        public async Task<Melsano.TelreTo.Api.Bio.Identifications.BioIdentificationStatusModel> GetIdentificationStatusAsync(string queryUrl, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync(queryUrl, req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<Melsano.TelreTo.Api.Bio.Identifications.BioIdentificationStatusModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the standard identification status path from its id.
        /// </summary>
        public Task<Melsano.TelreTo.Api.Bio.Identifications.BioIdentificationStatusModel> GetIdentificationStatusAsync(Guid identificationId, CancellationToken cancellationToken = default) {
            return GetIdentificationStatusAsync($"api/bio/identifications/{identificationId}/status", cancellationToken);
        }

        /// <summary>
        /// Single request with no polling and no subscription; the response is returned as
        /// deserialized.
        /// </summary>
        public async Task<BioAuthenticationResponse> AuthenticateAsync(BioAuthenticationRequest request, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request);
            var response = await SendAsync("api/bio/authentications", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<BioAuthenticationResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// One POST comparing an identification document with a face; the result is returned
        /// directly.
        /// </summary>
        public async Task<IdentificationDocumentFaceMatchingResponse> MatchIdentificationDocumentToFaceAsync(IdentificationDocumentFaceMatchingRequest request, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request);
            var response = await SendAsync("api/bio/identification-documents/face-matching", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<IdentificationDocumentFaceMatchingResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Playback data for a video identification session, by session id.
        /// </summary>
        public async Task<VideoIdentificationPlaybackModel> GetVideoIdentificationPlaybackAsync(Guid videoIdentificationSessionId, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/bio/video-identifications/{videoIdentificationSessionId}/playback", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<VideoIdentificationPlaybackModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// One POST comparing faces; no subscription or polling.
        /// </summary>
        public async Task<FaceMatchingResponse> MatchFacesAsync(FaceMatchingRequest request, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request);
            var response = await SendAsync("api/bio/faces/matching", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<FaceMatchingResponse>(cancellationToken).ConfigureAwait(false);
        }

        #endregion
        #region Common code

        /// <summary>
        /// Returns the final response of a deferred operation. An already completed status is
        /// returned at once with no extra requests; otherwise the loop waits QueryAfter, re-reads
        /// the status from its QueryUrl and repeats until Completed is true.
        /// </summary>
        async Task<TResponse> pollDeferredCompletionAsync<TResponse>(DeferrableOperationStatus<TResponse> operationStatus, CancellationToken cancellationToken) where TResponse : class {
            if (!operationStatus.Completed) {
                // Links the caller's token with a timeout token from
                // Options.Bio.DeferredCompletionTimeout, so either one stops polling. With a 2
                // second QueryAfter and a 30 second timeout there are at most about 15 waits,
                // fewer once request time is counted.
                var linkedCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(
                    cancellationToken, new CancellationTokenSource(Options.Bio.DeferredCompletionTimeout).Token).Token;
                while (!operationStatus.Completed) {
                    // Checked before each wait so a cancellation or timeout that already fired
                    // ends the loop without one more delay.
                    linkedCancellationToken.ThrowIfCancellationRequested();
                    // QueryAfter is read with .Value, so an incomplete status must carry a delay.
                    // A cancel during the wait ends it with TaskCanceledException.
                    await Task.Delay(operationStatus.QueryAfter.Value, linkedCancellationToken);
                    var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
                    // Each poll uses the QueryUrl from the latest status, not the first, so the
                    // server may change the polling address between rounds.
                    var response = await SendAsync(operationStatus.QueryUrl, req, linkedCancellationToken).ConfigureAwait(false);
                    // Replaces the whole status, so the next round's delay, URL and completion
                    // flag all come from this response.
                    operationStatus = await response.Content.CustomReadAsAsync<DeferrableOperationStatus<TResponse>>(linkedCancellationToken).ConfigureAwait(false);
                }
            }
            // Response is read only after Completed is true, either on entry or from the last
            // poll.
            return operationStatus.Response;
        }

        /// <summary>
        /// Internal fetch of the raw document model; GetDocumentAsync(Guid) wraps its result
        /// afterwards.
        /// </summary>
        internal async Task<DocumentModel> GetDocumentModelAsync(Guid id, CancellationToken cancellationToken = default) {
            var req = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await SendAsync($"api/documents/{id}", req, cancellationToken).ConfigureAwait(false);
            return await response.Content.CustomReadAsAsync<DocumentModel>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns an object's public properties into a query string by reflection. Null values are
        /// skipped and other values use ToString, so a bool is written as True or False. The
        /// collection from ParseQueryString URL-encodes when turned into a string.
        /// </summary>
        internal static string ToQueryString(object obj) {
            var queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);

            // Obj must not be null; GetType on null throws NullReferenceException.
            foreach (var prop in obj.GetType().GetProperties()) {
                var value = prop.GetValue(obj);
                if (value != null) { 
                    queryString[prop.Name] = value.ToString();
                }
            }
            // Returns an empty string rather than a lone "?" when every property was null or the
            // object has none, so callers can append the result to a path unconditionally.
            if (queryString.Count == 0) {
                return string.Empty;
            }
            return "?" + queryString.ToString();
        }



        #endregion


    }
}
