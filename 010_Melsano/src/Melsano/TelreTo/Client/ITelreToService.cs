/*
 * Declares the asynchronous operations of the main client: signature sessions, documents and
 * signers, raw content reads, file validation, certificate upload, document keys, applications and
 * their API keys, two-step signing and authentication, archival extension and PDF stamping. It
 * extends ITagHandler, so WithTags yields another ITelreToService, and
 * TelreToServiceFactory.GetService returns a TelreToService through it. Signing and authentication
 * finish in Complete calls taking a String state plus client-produced bytes. Each method here
 * accepts an optional CancellationToken, and many take an optional subscriptionId.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Applications;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.FileValidation;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.Spa.Api;
using Melsano.Spa.Api.ApplicationKeys;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using FileInfo = System.IO.FileInfo;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Defines all methods supported by the TelreTo.
    /// </summary>
    public interface ITelreToService : ITagHandler<ITelreToService>
    {
        /// <summary>
        /// Session metadata and the documents to sign are separate optional arguments beside the
        /// request, both defaulting to null.
        /// </summary>
        Task<CreateSignatureSessionResponse> CreateSignatureSessionAsync(CreateSignatureSessionRequest request, Guid? subscriptionId = default, NameValueCollection metadata = null, List<SignatureSessionDocumentToSign> documents = null, System.Threading.CancellationToken cancellationToken = default);

        Task<SignatureSession> GetSignatureSessionAsync(Guid id, System.Threading.CancellationToken cancellationToken = default);
        Task<Document> GetDocumentAsync(Guid id, CancellationToken cancellationToken = default);
        /// <summary>
        /// Overload for a DocumentModel already held, instead of the Guid lookup above.
        /// </summary>
        Task<Document> GetDocumentAsync(DocumentModel model, CancellationToken cancellationToken = default);
        Task<List<Signer>> GetDocumentSignersAsync(Guid id, CancellationToken cancellationToken = default);
        Task<Document> FindDocumentByKeyAsync(string key, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike FindDocumentByKeyAsync, which returns the Document, this returns a
        /// DocumentKeyQueryResult about the key itself.
        /// </summary>
        Task<DocumentKeyQueryResult> FindDocumentKeyAsync(string key, CancellationToken cancellationToken = default);
        Task<Stream> OpenReadAsync(string location, CancellationToken cancellationToken = default);
        /// <summary>
        /// Reads the same string location as OpenReadAsync but buffers the whole content into a
        /// byte array in memory.
        /// </summary>
        Task<byte[]> GetContentAsync(string location, CancellationToken cancellationToken = default);
        Task<FileValidationOptions> GetFileValidationOptions(Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        Task<ValidateFileResponse> ValidateFileAsync(FileDescription fileInfo, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// FileInfo is System.IO.FileInfo through the alias at the top, a file-system file rather
        /// than the FileDescription of the other overload.
        /// </summary>
        Task<ValidateFileResponse> ValidateFileAsync(FileInfo fileInfo, Guid? subscriptionId = null, CancellationToken cancellationToken = default);
        Task<UploadCertificateResponse> UploadCertificateAsync(Byte[] certContent, Guid? subscriptionId = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Request-object form of the upload; the overload above takes the raw certificate bytes.
        /// </summary>
        Task<UploadCertificateResponse> UploadCertificateAsync(UploadCertificateRequest request, Guid? subscriptionId = null, CancellationToken cancellationToken = default);
        Task<DocumentKeyModel> AllocateDocumentKeyAsync(NameValueCollection provisionalMetadata = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// count sets how many keys to allocate, with a single provisionalMetadata collection
        /// supplied for the whole batch.
        /// </summary>
        Task<List<DocumentKeyModel>> AllocateDocumentKeysAsync(int count, NameValueCollection provisionalMetadata = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default);
        Task<ApplicationModel> CreateApplicationAsync(
            String name,
            IEnumerable<Roles> roles,
            NameValueCollection defaultDocumentMetadata = null,
            Guid? subscriptionId = null,
            CancellationToken cancellationToken = default);
        Task<CreateApplicationApiKeyResponse> CreateApplicationKeyAsync(Guid applicationId, DateTimeOffset? expiresOn = null, string description = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the same arguments as CreateApplicationAsync but returns a named tuple of the
        /// application and a String access-token key.
        /// </summary>
        Task<(ApplicationModel Application, String AccessTokenKey)> CreateApplicationAndKeyAsync(
            String name,
            IEnumerable<Roles> roles,
            NameValueCollection defaultDocumentMetadata = null,
            Guid? subscriptionId = null,
            CancellationToken cancellationToken = default);
        Task<NameValueCollection> GetApplicationDefaultDocumentMetadataAsync(Guid applicationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the replacement default metadata and returns a NameValueCollection as well.
        /// </summary>
        Task<NameValueCollection> UpdateApplicationDefaultDocumentMetadataAsync(Guid applicationId, NameValueCollection defaultDocumentMetadata, CancellationToken cancellationToken = default);
        Task<PrepareSignatureResult> PrepareSignatureAsync(
            FileReference file,
            CertificateReference certificate,
            PrepareSignatureOptions options = null,
            Guid? subscriptionId = null,
            CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the String state with the raw signature bytes and yields a Document.
        /// </summary>
        Task<Document> CompleteSignatureAsync(String state, Byte[] signature, CancellationToken cancellationToken = default);
        Task<ExtendArchivalSignatureResult> ExtendArchivalSignatureAsync(
            FileReference file,
            ExtendArchivalSignatureOptions options = null,
            Guid? subscriptionId = null,
            CancellationToken cancellationToken = default);
        Task<List<DocumentKeySummary>> ListUnusedDocumentKeysAsync(MetadataFilter? metadataFilter = null, Guid? subscriptionId = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the prepare and extend calls, options here has no default value and no
        /// subscriptionId is taken.
        /// </summary>
        Task<StampPdfResult> StampPdfAsync(FileReference file, StampPdfOptions options, CancellationToken cancellationToken = default);
        Task<PrepareAuthenticationResult> PrepareAuthenticationAsync(
            Guid? securityContextId = null,
            bool? ignoreRevocationStatusUnknown = null,
            Guid? subscriptionId = null,
            CancellationToken cancellationToken = default);
        /// <summary>
        /// Besides the state and signature, the certificate itself is sent as raw bytes.
        /// </summary>
        Task<AuthenticationResult> CompleteAuthenticationAsync(String state, Byte[] certificate, Byte[] signature, CancellationToken cancellationToken = default);
    }
}
