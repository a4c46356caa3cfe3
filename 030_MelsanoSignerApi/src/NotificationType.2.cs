/*
 * Every notification event kind, with explicit contiguous values 0 to 29 and no Code strings, so
 * only a member's name and number identify it. Because each value is written out, moving lines
 * does not renumber anything. A new kind needs an unused number, and the next free one is 30.
 * Reusing a number would make two names share one value.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum NotificationType
    {
        PendingSignature = 0,
        PendingApproval = 1,
        FlowActionCompleted = 2,
        DocumentConcluded = 3,
        ObserverAdded = 4,
        DocumentDeleted = 5,
        ElectronicSignatureAuthenticationCode = 6,
        NewTermsOfUseVersion = 7,
        FlowEdited = 8,
        InvoiceClosed = 9,
        MultiplePendingActions = 10,
        BatchActionCompleted = 11,
        DocumentRefused = 12,
        DocumentVersionAdded = 13,
        FailedInvoiceCharge = 14,
        SuccessInvoiceCharge = 15,
        ReminderInvoice = 16,
        FastSignatureCompleted = 17,
        MultipleDocumentsConcluded = 18,
        DocumentCanceled = 19,
        DocumentExpired = 20,
        AccessRequest = 21,
        InvoiceCreated = 22,
        DocumentAttachmentsAdded = 23,
        DocumentAttachmentDeleted = 24,
        ReportAvailable = 25,
        ReportError = 26,
        MultipleDocumentsDeleted = 27,
        TermsOfUseUpdatedAdminNotification = 28,
        ReceiptIssued = 29
    }
}
