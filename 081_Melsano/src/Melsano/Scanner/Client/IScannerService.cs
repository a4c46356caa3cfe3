using Melsano.Scanner.Api;
using Melsano.Scanner.Api.Documents;
using Melsano.Scanner.Api.ScanSession;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.Scanner.Client
{
    public interface IScannerService
    {
        #region ScanSessions
        
        /// <summary>
        /// Create a scan session;
        /// The URL returned in the <see cref="CreateScanSessionResponse"/> is the one for the end user(s) to open
        /// to perform the scan.
        /// Poll the GetScanSession method with the returned session id to get the session outcome.
        /// </summary>
        /// <param name="returnUrl">the URL to redirect to when the scan session result</param>
        /// <param name="multifile">whether the scan should be "multipage"; true if several documents may be scanned during a session</param>
        /// <param name="subscriptionId">optional subscription id to associate with the scan session instead of the default subscription</param>
        Task<CreateScanSessionResponse> CreateScanSessionAsync(string returnUrl, bool multifile = false, MetadataPresets metadataPresets = null, Guid? subscriptionId = null);
        
        /// <summary>
        /// Create a scan session;
        /// The URL returned in the <see cref="CreateScanSessionResponse"/> is the one for the end user(s) to open
        /// to perform the scan.
        /// Poll the GetScanSession method with the returned session id to get the session outcome.
        /// </summary>
        /// <param name="request">parameters of session to create</param>
        /// <param name="subscriptionId">optional subscription id to associate with the scan session instead of the default subscription</param>
        Task<CreateScanSessionResponse> CreateScanSessionAsync(CreateScanSessionRequest request, Guid? subscriptionId = null);
        
        /// <summary>
        /// Create a scan session;
        /// The URL returned in the <see cref="CreateScanSessionResponse"/> is the one for the end user(s) to open
        /// to perform the scan.
        /// Poll the GetScanSession method with the returned session id to get the session outcome.
        /// </summary>
        /// <param name="request">parameters of session to create</param>
        /// <param name="subscriptionId">optional subscription id to associate with the scan session instead of the default subscription</param>
        Task<CreateScanSessionResponse> CreateScanSessionAsync(CreateScanSessionRequest2 request, Guid? subscriptionId = null);

        /// <summary>
        /// Returns the session's current state. Result is null until the session has ended, so poll
        /// until it has a value.
        /// </summary>
        Task<ScanSession> GetScanSessionAsync(Guid scanSessionId);
        #endregion

        #region Documents
        /// <summary>
        /// Get the download link for the content of the specified scanned document.
        /// </summary>
        Task<string> GetDocumentDownloadLinkAsync(Guid documentId);

        /// <summary>
        /// Resolves the download link first, then streams it; the caller must dispose the stream.
        /// </summary>
        Task<Stream> OpenReadDocumentAsync(Guid documentId);
        /// <summary>
        /// Downloads the whole content into memory in a single request.
        /// </summary>
        Task<byte[]> GetDocumentContentAsync(Guid documentId);

        /// <summary>
        /// Like the content link, a relative link from the server is made absolute using the
        /// configured endpoint.
        /// </summary>
        Task<string> GetDocumentMetadataFileDownloadLinkAsync(Guid documentId);

        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        Task<Stream> OpenReadDocumentMetadataFileAsync(Guid documentId);

        /// <summary>
        /// Reads the whole metadata file into memory.
        /// </summary>
        Task<byte[]> GetDocumentMetadataFileContentAsync(Guid documentId);
        
        /// <summary>
        /// Gets the latest document version associated with the given UID.
        /// </summary>
        /// <param name="uid">Document UID</param>
        /// <param name="subscriptionId">Optional subscription id to change subscription</param>
        Task<DocumentLookupResponse> GetDocumentByUidAsync(string uid, Guid? subscriptionId = null);
        #endregion
    }
}
