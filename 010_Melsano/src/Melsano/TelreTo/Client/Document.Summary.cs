using System;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.SignatureSessions;

namespace Melsano.TelreTo.Client
{
	/// <summary>
	/// Represents a "document" in TelreTo belonging to a signature session.
	/// </summary>
	public class SignatureSessionDocument : Document
    {
        /// <summary>
        /// Kept as the session-specific type so Status and DateSigned can be read without a cast;
        /// the base class holds the same object.
        /// </summary>
        private readonly SignatureSessionDocumentSummary model;

        /// <summary>
        /// The base field may later be replaced by the full model, but this field keeps the session
        /// summary.
        /// </summary>
        internal SignatureSessionDocument(TelreToService service, SignatureSessionDocumentSummary demol) : base(service, demol)
        {
            model = demol;
        }

        /// <summary>
        /// The signing status of the document.
        /// </summary>
        public DocumentStatus Status { get { return model.Status; } }

        /// <summary>
        /// Date of the signature expressed in WALL-CLOCK TIME of the signer's computer,
        /// without explicit offset information.If the document's Status is not Signed this
        /// property is null.
        /// </summary>
        public DateTimeOffset? DateSigned { get { return model.DateSigned; } }
    }
}
