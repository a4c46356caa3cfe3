namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Organization document count report response structure.
    /// <br/>
    /// This type is documented here: <c>melsano-signer-api.html</c>, when that file is built.
    /// </summary>
    public class OrganizationDocumentCountDto
    {
        /// <summary>
        /// Gets or sets the group key
        /// </summary>
        public OrganizationDocumentCountGroupKeyDto Key { get; set; }

        /// <summary>
        /// Gets or sets the documents count
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// Represents an organization document count group key
    /// </summary>
    public class OrganizationDocumentCountGroupKeyDto
    {
        /// <summary>
        /// Gets or sets the document status code
        /// </summary>
        public string StatusCode { get; set; }
    }
}
