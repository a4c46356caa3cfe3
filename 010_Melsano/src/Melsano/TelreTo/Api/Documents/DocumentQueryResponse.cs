namespace Melsano.TelreTo.Api.Documents
{
    /// <summary>
    /// Response of GET api/documents/keys/{key} (TelreToService.FindDocumentByKeyAsync, the site's
    /// DocumentsController.FindByKey): Found is false for a key with no document, else Document is set.
    /// </summary>
    public class DocumentQueryResponse
    {
        public bool Found { get; set; }
        public DocumentModel Document { get; set; }
    }
}
