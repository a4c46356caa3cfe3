using Melsano.TelreTo.Api.Documents;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Client
{
	/// <summary>
	/// Represents a "document" in TelreTo, which is the combination of an "original" file, and optionally a "marked" file and a "signed" file.
	/// </summary>
	public class Document
    {
        /// <summary>
        /// Used to fetch the full model and the signers on demand.
        /// </summary>
        private readonly TelreToService service;
        /// <summary>
        /// Starts as a summary and is replaced in place by the full DocumentModel on first need, so
        /// later calls skip the request.
        /// </summary>
        private Melsano.TelreTo.Api.Documents.DocumentSummary model;
        private List<Signer> _signerValidationModels = null;
        private NameValueCollection _metadata = null;

        /// <summary>
        /// GUID of the document's model object.
        /// </summary>
        public Guid Id { get { return model.Id; } }

        /// <summary>
        /// Gets the key of the document. Only available with the combination <c>DocumentKey</c> = <c>SecurityContext</c> = null.
        /// </summary>
        public string Key { get { return model.Key; } }

        /// <summary>
        /// Gets the formatted key of the document. Only available with the combination <c>DocumentKey</c> = <c>SecurityContext</c> = null.
        /// </summary>
        public string FormattedKey { get { return model.FormattedKey; } }

        /// <summary>
        /// The original file.
        /// </summary>
        public DocumentFile OriginalFile { get; }

        /// <summary>
        /// The marked file. Returns null if it doesn't exist.
        /// </summary>
        public DocumentFile MarkedFile { get; }

        /// <summary>
        /// The signed file.  Returns null if it doesn't exist.
        /// </summary>
        public DocumentFile SignedFile { get; }

        /// <summary>
        /// The signature type.
        /// </summary>
        public Api.SignatureTypes SignatureType { get { return model.SignatureType; } }

        /// <summary>
        /// The date until which the document is available.
        /// </summary>
        public DateTimeOffset? AvailableUntil { get { return model.AvailableUntil; } }

        internal Document(TelreToService service, Melsano.TelreTo.Api.Documents.DocumentSummary model)
        {
            this.service = service;
            this.model = model;
            // The original file is always wrapped; the marked and signed files are wrapped only
            // when the summary has them, otherwise they are null.
            OriginalFile = new DocumentFile(service, model.OriginalFile);
            MarkedFile = model.MarkedFile is null ? null : new DocumentFile(service, model.MarkedFile);
            SignedFile = model.SignedFile is null ? null : new DocumentFile(service, model.SignedFile);
        }

        /// <summary>
        /// Lazily upgrades the summary to the full model with one request, then reuses it.
        /// </summary>
        private async Task<Melsano.TelreTo.Api.Documents.DocumentModel> getFullModelAsync()
        {
            // A model that is already a DocumentModel, whether passed in or fetched earlier,
            // avoids another request.
            if (!(model is DocumentModel))
            {
                model = await service.GetDocumentModelAsync(model.Id);
            }
            return (DocumentModel)model;
        }

        /// <summary>
        /// Gets the list of Signers whose metadata was fetched from the certificates.
        /// </summary>
        public async Task<List<Api.SignerSummary>> GetSignerSummariesAsync()
        {
            var documentModel = await getFullModelAsync();
            return documentModel.Signers;
        }

        /// <summary>
        /// Gets the list of Signers with validation results for their certificates.
        /// </summary>
        public async Task<List<Signer>> GetSignersAsync()
        {
            // Cached after the first successful call; failures are not cached, so a later call
            // retries.
            return _signerValidationModels ?? (_signerValidationModels = await service.GetDocumentSignersAsync(Id));
        }

        /// <summary>
        /// Gets the plain-text-serializable metadata items, keyed by their field names.
        /// </summary>
        public async Task<NameValueCollection> GetMetadataAsync()
        {
	        // The converted metadata is cached, so changes made by callers to the returned
	        // collection persist across calls.
	        return _metadata ?? (_metadata = (await getFullModelAsync()).Metadata.ToNameValueCollection());
        }
    }
}
