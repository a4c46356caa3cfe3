/*
 * Webhook event types numbered from DocumentConcluded 1 to DocumentResumed 11, with Test pinned
 * apart at 100.
 */
namespace Melsano.Signer.Api
{
    public enum WebhookTypes
    {
        DocumentConcluded = 1,
        InvoiceClosed,
        DocumentRefused,
        DocumentApproved,
        DocumentSigned,
        DocumentCanceled,
        DocumentExpired,
        DocumentsCreated,
        DocumentDeleted,
        DocumentPaused,
        DocumentResumed,
        /// <summary>
        /// The members after Test count on from it: DocumentsDeleted is 101, and the list ends with
        /// WhenDocumentsDeleted at 112. Inserting a member here would renumber every member that
        /// follows.
        /// </summary>
        Test = 100,
        // Members the site uses that this version lacked (appended).
        DocumentsDeleted,
        DocumentsDeletedQueued,
        WhenDocumentApproved,
        WhenDocumentCanceled,
        WhenDocumentConcluded,
        WhenDocumentExpired,
        WhenDocumentPaused,
        WhenDocumentRefused,
        WhenDocumentResumed,
        WhenDocumentSigned,
        WhenDocumentsCreated,
        WhenDocumentsDeleted
    }
}
