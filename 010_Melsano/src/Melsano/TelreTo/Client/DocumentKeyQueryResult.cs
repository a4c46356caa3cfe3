using System.Collections.Specialized;
using Melsano.TelreTo.Api.DocumentKeys;

namespace Melsano.TelreTo.Client
{
	/// <summary>
	/// The result of a document key query.
	/// </summary>
	public class DocumentKeyQueryResult
    {
        /// <summary>
        /// Indicates whether the document key was found and access to it was granted.
        /// </summary>
        public bool Found { get; }

        /// <summary>
        /// Gets the formatted key of the document.
        /// </summary>
        public string FormattedKey { get; }

        /// <summary>
        /// Indicates whether the queried document key has a document already created. In this case, the properties
        /// <c>Document</c> and <c>ProvisionalMetadata</c> are null.
        /// </summary>
        public bool HasDocument { get; }

        /// <summary>
        /// Gets the provisional metadata items, keyed by their names.
        /// </summary>
        public NameValueCollection ProvisionalMetadata { get; }

        /// <summary>
        /// The <c>Document</c> object for the document key, or null if the document key has no document. You can use this
        /// object to download the input files for the services to sign or authenticate.
        /// </summary>
        public Document Document { get; }

        internal DocumentKeyQueryResult(TelreToService telreToService, DocumentKeyQueryResponse response)
        {
            Found = response.Found;
            FormattedKey = response.FormattedKey;
            HasDocument = response.HasDocument;
            var m = response.ProvisionalMetadata;
            // Stays null when the response has no provisional metadata, rather than becoming an
            // empty collection.
            ProvisionalMetadata = m is null
                ? null
                : m.ToNameValueCollection();
            // The Document is built only when the response carries one.
            Document = response.Document is null ? null : new Document(telreToService, response.Document);
        }
    }
}
